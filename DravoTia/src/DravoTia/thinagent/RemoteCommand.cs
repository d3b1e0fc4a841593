/*
 * Serializable command sent to an agent: a target device or toner, a command kind, a session id,
 * and generic long, int and string values.
 */
using System;

namespace DravoTia.thinagent
{
    [Serializable]
    public class RemoteCommand
    {
        public string deviceId;
        public string tonerId;
        public long longValue;
        public int intValue;
        public string stringValue;
        public string sessionId;
        public CommandEnum remoteCmd;
        public DateTime recordTimestamp;
    }
}
