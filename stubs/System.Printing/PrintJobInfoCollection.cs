// Stand-in for System.Printing.PrintJobInfoCollection (Windows print spooler API, missing under Mono): the jobs of a PrintQueue.
using System.Collections;
using System.Collections.Generic;

namespace System.Printing;

public class PrintJobInfoCollection : IEnumerable<PrintSystemJobInfo>, IDisposable
{
    readonly List<PrintSystemJobInfo> jobs;

    internal PrintJobInfoCollection(List<PrintSystemJobInfo> jobs)
    {
        this.jobs = jobs;
    }

    public IEnumerator<PrintSystemJobInfo> GetEnumerator() => jobs.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
    }
}
