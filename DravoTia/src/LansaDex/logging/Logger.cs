/*
 * Hands each entry to all its log targets. Debug entries are dropped unless the logger was built
 * with debug logging on.
 */
using System;
using System.Collections.Generic;
using LansaDex.logging.LogTargets;

namespace LansaDex.logging;

/// <summary>
/// Every Log and LogX overload builds a LogEntry and ends in Log(LogEntry), which passes it to each
/// target in the order the targets were added; info messages get the Success type. The target list
/// is locked for each change, lookup and delivery, so other threads add or remove targets only
/// between deliveries.
/// </summary>
public class Logger : ILogger {

	private readonly List<ILogTarget> targets = new List<ILogTarget>();
	private readonly bool logDebug;

	public Logger(bool logDebug) {
		this.logDebug = logDebug;
	}

	public void AddLogTarget(ILogTarget logger) { lock (targets) targets.Add(logger); }
	public void RemoveLogTarget(ILogTarget logger) { lock (targets) targets.Remove(logger); }
	public void ClearLogTargets() { lock (targets) targets.Clear(); }

	public ILogTarget? GetNextLogTarget() {
		lock (targets) return targets.Count > 0 ? targets[0] : null;
	}

	public ILogTarget? GetNextLogTarget(ILogTarget logger) {
		lock (targets) {
			// IndexOf gives -1 for an unknown target, so index becomes 0 and the call returns
			// null. With two targets, asking after the second gives index 2, which also returns
			// null.
			int index = targets.IndexOf(logger) + 1;
			return index > 0 && index < targets.Count ? targets[index] : null;
		}
	}

	public void Log(LogEntryType typ, string message, int eventId) { Log(new LogEntry(typ, message, eventId, null)); }
	public void Log(LogEntryType typ, string message) { Log(typ, message, 0); }

	public void Log(LogEntry entry) {
		if (entry.Type == LogEntryType.Debug && !logDebug) return;
		lock (targets) {
			// A target that throws ends delivery of this entry, so later targets miss it, and the
			// exception reaches the caller.
			foreach (ILogTarget target in targets) target.NewMessage(entry);
		}
	}

	public void LogInfo(string message) { Log(LogEntryType.Success, message, 0); }
	public void LogInfo(string message, int eventId) { Log(LogEntryType.Success, message, eventId); }
	public void LogWarn(string message) { Log(LogEntryType.Warning, message, 0); }
	public void LogWarn(string message, int eventId) { Log(LogEntryType.Warning, message, eventId); }
	public void LogError(string message) { Log(LogEntryType.Error, message, 0); }
	public void LogError(string message, Exception ex) { LogError(message, ex, 0); }
	public void LogError(string message, Exception ex, int eventId) { Log(new LogEntry(LogEntryType.Error, message, eventId, ex)); }
	public void LogDebug(string message) { Log(LogEntryType.Debug, message, 0); }
	public void LogDebug(string message, int eventId) { Log(LogEntryType.Debug, message, eventId); }
}
