/*
 * Routes IClientLogger messages to a named log4net logger. It looks up the numeric level in a
 * dictionary of handlers, and each handler writes only when log4net has that level enabled.
 */
using Galrerio.Clients.Util.Logger;
using log4net;
using System;
using System.Collections.Generic;

namespace Galrerio.Clients.Util.Logger
{
	public class Log4NetLogger : IClientLogger
	{
		private readonly Dictionary<int, Action<string>> _logDict = new Dictionary<int, Action<string>>();
		private ILog _logger;

		public Log4NetLogger(string loggerName)
		{
			_logger = LogManager.GetLogger(loggerName);
			_logDict.Add(LogType.INFO, Info);
			_logDict.Add(LogType.CRITICAL, Critical);
			_logDict.Add(LogType.ERROR, Error);
			_logDict.Add(LogType.DEBUG, Debug);
			_logDict.Add(LogType.WARNING, Warning);
			// EVENTS shares the warning handler.
			_logDict.Add(LogType.EVENTS, Warning);
		}


		/// <summary>
		/// Levels with no entry, such as LOG_ALWAYS (33) or 0, fall back to the warning handler
		/// instead of throwing.
		/// </summary>
		public void Log(int log, string message)
		{
			if (_logDict.ContainsKey(log))
			{
				_logDict[log].Invoke(message);
			}
			else
				_logDict[LogType.WARNING].Invoke(message);
		}
		private void Info(String message)
		{
			if (_logger.IsInfoEnabled)
				_logger.Info(message);
		}

		private void Critical(String message)
		{
			if (_logger.IsFatalEnabled)
				_logger.Fatal(message);
		}

		private void Error(String message)
		{
			if (_logger.IsErrorEnabled)
				_logger.Error(message);
		}

		private void Debug(String message)
		{
			if (_logger.IsDebugEnabled)
				_logger.Debug(message);
		}
		private void Warning(String message)
		{
			if (_logger.IsWarnEnabled)
				_logger.Warn(message);
		}
	}
}
