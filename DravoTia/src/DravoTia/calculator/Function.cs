/*
 * Calculator function that checks its argument count before calculate uses the values.
 */
namespace DravoTia.calculator;

public interface Function {
    bool validNrOfArguments(int count);

    double calculate(double[] values);
}
