/*
 * Binary subtraction at priority 1; operators of equal priority within a segment are applied left
 * to right.
 */
namespace DravoTia.calculator
{
    public class SubOperation : Operation
    {
        public int getPriority()
        {
            return 1;
        }

        public double calculate(double a, double b)
        {
            return a - b;
        }
    }
}
