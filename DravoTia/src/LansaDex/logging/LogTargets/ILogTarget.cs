/*
 * Log sinks take entries through NewMessage and return them through GetMessage.
 */
using System.Collections.Generic;

namespace LansaDex.logging.LogTargets;

public interface ILogTarget {
	void NewMessage(LogEntry message);

	List<LogEntry> GetMessage();
}
