/*
 * Numeric log levels passed to IClientLogger.Log, with values running from 30 to 36.
 */
namespace Galrerio.Clients.Util.Logger
{
	public class LogType
	{
		public const int INFO = 30;
		public const int CRITICAL = 31;
		public const int ERROR = 32;
		public const int LOG_ALWAYS = 33;
		public const int DEBUG = 34;
		public const int WARNING = 35;
		public const int EVENTS = 36;
	}
}
