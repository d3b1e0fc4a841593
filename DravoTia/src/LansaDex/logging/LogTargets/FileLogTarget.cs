/*
 * Appends each entry as one line to a log file; GetMessage returns the entries of this run.
 */
using System.Collections.Generic;
using System.IO;

namespace LansaDex.logging.LogTargets;

public class FileLogTarget : ILogTarget {

	private readonly string fileName;
	private readonly List<LogEntry> messages = new List<LogEntry>();

	public FileLogTarget(string fileName) {
		this.fileName = fileName;
	}

	public void NewMessage(LogEntry message) {
		lock (messages) {
			messages.Add(message);
			File.AppendAllText(fileName, message + System.Environment.NewLine);
		}
	}

	public List<LogEntry> GetMessage() {
		lock (messages) return new List<LogEntry>(messages);
	}
}
