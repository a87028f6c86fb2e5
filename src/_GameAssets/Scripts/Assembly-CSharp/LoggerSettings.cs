using System;

// DebugLogger's inspector settings.
[Serializable]
public class LoggerSettings {
	// hidden until the secret tap sequence (or DebugLogger.forceOpen) shows it
	public bool StartHidden = true;
	// the same message this many times in a row is kept no more
	public int RepeatedMessageCutOff = 10;
	// the oldest line goes once there are more than this
	public int MaxLinesVisible = 20;
	public int FontSize = 16;
	// pixels between the lines
	public float LabelSpacing = 2f;
	// Close hides the logger so that the tap sequence can open it again; otherwise it turns it off
	public bool AllowReopen = true;
}
