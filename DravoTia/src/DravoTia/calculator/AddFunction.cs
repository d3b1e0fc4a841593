/*
 * Unary plus for the formula evaluator: it accepts exactly one argument and returns it unchanged.
 */
namespace DravoTia.calculator
{
    public class AddFunction : Function
    {
        public double calculate(double[] values)
        {
            return values[0];
        }

        public bool validNrOfArguments(int count)
        {
            return count == 1;
        }
    }
}
