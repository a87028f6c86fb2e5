using UnityEngine;

// One message that DebugLogger keeps: its type, the line it shows, and the stack trace shown when it is tapped.
public class LogStorage {
	public LogType StringType;
	public string VisibleString;
	public string StackTrace;

	public LogStorage(string condition, LogType type, string stackTrace) {
		StringType = type;
		VisibleString = condition;
		StackTrace = stackTrace;
	}
}
