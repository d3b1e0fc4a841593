/*
 * Thrown by USBPrinter.openPort when the device path of a USB printer is not found.
 */
using System;

namespace DravoTia.utils
{
    public class PathNotDoundException : Exception
    {
        public PathNotDoundException(string message) : base(message)
        {
        }
    }
}
