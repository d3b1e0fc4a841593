/*
 * Binary multiplication at priority 2, applied before the priority-1 addition and subtraction.
 */
namespace DravoTia.calculator
{
    public class MulOperation : Operation
    {
        public int getPriority()
        {
            return 2;
        }

        public double calculate(double a, double b)
        {
            return a * b;
        }
    }
}
