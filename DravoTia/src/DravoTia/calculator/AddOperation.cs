/*
 * Binary addition at priority 1, below multiplication and division, so those are applied first.
 */
namespace DravoTia.calculator
{
    public class AddOperation : Operation
    {
        public int getPriority()
        {
            return 1;
        }

        public double calculate(double a, double b)
        {
            return a + b;
        }
    }
}
