/*
 * Binary calculator operator whose priority orders it among other operators.
 */
namespace DravoTia.calculator;

public interface Operation
{
    int getPriority();

    double calculate(double a, double b);
}
