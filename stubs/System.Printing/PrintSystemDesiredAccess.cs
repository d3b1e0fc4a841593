// Stand-in for System.Printing.PrintSystemDesiredAccess (Windows print spooler API, missing under Mono).
namespace System.Printing;

public enum PrintSystemDesiredAccess
{
    AdministratePrinter = 0x000F000C,
}
