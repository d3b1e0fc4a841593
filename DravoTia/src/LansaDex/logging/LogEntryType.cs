/*
 * Error, Debug and Warning take EventLogEntryType values 1, 4 and 2, so Success at 3 clashes with
 * none of them.
 */
using System.Diagnostics;

namespace LansaDex.logging;

public enum LogEntryType
{
    Success = 3,
    Error = EventLogEntryType.Error,
    Debug = EventLogEntryType.Information,
    Warning = EventLogEntryType.Warning
}
