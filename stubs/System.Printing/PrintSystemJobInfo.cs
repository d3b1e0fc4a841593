// Stand-in for System.Printing.PrintSystemJobInfo (Windows print spooler API, missing under Mono): one job of a queue,
// from the Status value (JOB_STATUS_* flags) of the queue's Jobs\<n> key.
namespace System.Printing;

public class PrintSystemJobInfo
{
    const int JobStatusPrinting = 0x10;

    readonly int status;

    internal PrintSystemJobInfo(int status)
    {
        this.status = status;
    }

    public bool IsPrinting => (status & JobStatusPrinting) != 0;
}
