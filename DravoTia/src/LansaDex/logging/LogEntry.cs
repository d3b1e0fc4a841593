/*
 * One log message with its type, event id, optional exception and the time it was made.
 */
using System;

namespace LansaDex.logging;

public class LogEntry {

	public LogEntryType Type { get; }
	public string Message { get; }
	public int EventId { get; }
	public Exception? Exception { get; }
	public DateTime Timestamp { get; } = DateTime.Now;

	public LogEntry(LogEntryType type, string message, int eventId, Exception? exception) {
		Type = type;
		Message = message;
		EventId = eventId;
		Exception = exception;
	}

	public override string ToString() {
		return Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + Type + " " + EventId + " " + Message
			+ (Exception != null ? " | " + Exception : "");
	}
}
