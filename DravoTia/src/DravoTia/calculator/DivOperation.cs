/*
 * Binary division at priority 2; a zero divisor yields infinity or NaN under double arithmetic.
 */
namespace DravoTia.calculator
{
    public class DivOperation : Operation
    {
        public int getPriority()
        {
            return 2;
        }

        public double calculate(double a, double b)
        {
            return a / b;
        }
    }
}
