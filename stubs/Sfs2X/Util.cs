// Replaces the SmartFoxServer 2X client API (Sfs2X.Util, Sfs2X.Logging): connection settings, disconnection reasons, log levels.
namespace Sfs2X.Util
{
	public class ConfigData
	{
		public string Host { get; set; } = "127.0.0.1";
		public int Port { get; set; } = 9933;
		public string Zone { get; set; }
		// Kept as state only: the stand-in always connects over TCP to Host:Port.
		public BlueBoxCfg BlueBox { get; set; } = new BlueBoxCfg();
	}

	public class BlueBoxCfg
	{
		public bool IsActive { get; set; }
	}

	public static class ClientDisconnectionReason
	{
		public static readonly string IDLE = "idle";
		public static readonly string KICK = "kick";
		public static readonly string BAN = "ban";
		public static readonly string MANUAL = "manual";
		public static readonly string UNKNOWN = "unknown";
	}
}

namespace Sfs2X.Logging
{
	public enum LogLevel { DEBUG = 100, INFO = 200, WARN = 300, ERROR = 400 }
}
