namespace DravoTia.definition
{
    public static class Globals
    {
        public static int unset = -1;
        public static int unsetValue = -99999;
    }
}
