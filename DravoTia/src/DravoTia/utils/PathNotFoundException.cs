/*
 * Thrown by USBPrinter.openPort when the device path of a USB printer is not found.
 */
using System;

namespace DravoTia.utils
{
    public class PathNotFoundException : Exception
    {
        public PathNotFoundException(string message) : base(message)
        {
        }
    }
}
