/*
 * Shared negative sentinels for unset values and toner or status states.
 */
namespace DravoTia.definition
{
    public static class Globals
    {
        public static int unset = -1;
        public static int unsetValue = -99999;
        public const int ok = -3, tonerLow = -4, tonerEmpty = -5, unknownValue = -2;
    }
}
