/*
 * Unary minus for the evaluator: it takes exactly one argument and returns its negation.
 */
namespace DravoTia.calculator
{
    public class SubFunction : Function
    {
        public double calculate(double[] values)
        {
            return -values[0];
        }

        public bool validNrOfArguments(int count)
        {
            return count == 1;
        }
    }
}
