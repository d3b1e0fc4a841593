/*
 * Event ids for log entries of the remote sync (ThinAgentSyncQueue passes them to the logger).
 */
namespace CM.DrateNor
{
    public static class LogCategory
    {
        public const int REMOTEREQUEST = 230;
        public const int SYNC = 240;
    }
}
