/*
 * Loggers keep a set of ILogTarget sinks that can be added, removed or cleared. GetNextLogTarget
 * may return null, so callers must check for it. Messages go through Log overloads that take a
 * type, message and optional event id, with a shortcut for each level.
 */
using System;
using LansaDex.logging.LogTargets;

namespace LansaDex.logging;

/// <summary>
/// this interface should be implemented by all loggers
/// </summary>
public interface ILogger {

	void AddLogTarget(ILogTarget logger);
	void RemoveLogTarget(ILogTarget logger);
	void ClearLogTargets();
	ILogTarget? GetNextLogTarget();
	ILogTarget? GetNextLogTarget(ILogTarget logger);

	void Log(LogEntryType typ, string message, int eventId);
	void Log(LogEntryType typ, string message);
	void Log(LogEntry entry);

	void LogInfo(string message);
	void LogInfo(string message, int eventId);
	void LogWarn(string message);
	void LogWarn(string message, int eventId);
	void LogError(string message);
	void LogError(string message, Exception ex);
	void LogError(string message, Exception ex, int eventId);
	void LogDebug(string message);
	void LogDebug(string message, int eventId);
}
