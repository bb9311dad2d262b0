/*
 * Writes a message at a numeric log level, such as LogType's values.
 */
namespace Galrerio.Clients.Util.Logger
{
	public interface IClientLogger
	{
		void Log(int log, string message);
	}
}
