// Stand-in for System.Printing.PrintServer (Windows print spooler API, missing under Mono): the local print server,
// whose queues PrintQueue reads from the registry keys the spooler keeps (HKLM\SYSTEM\CurrentControlSet\Control\Print\Printers).
namespace System.Printing;

public class PrintServer
{
    public PrintServer()
    {
    }
}
