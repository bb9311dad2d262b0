/*
 * Checks utility helpers: Scheduler timers and their argument checks, the level mapping of
 * Log4NetLogger captured with a log4net MemoryAppender, that AzureLogger accepts property
 * dictionaries sharing a key, and the case codes of CasedString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galrerio.Clients.Util.Extensions;
using Galrerio.Clients.Util.Helper;
using Galrerio.Clients.Util.Logger;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace Galrerio.Tests
{
    public class UtilTests
    {
        [Fact]
        public void SchedulerTimerFiresItsHandler()
        {
            var fired = new ManualResetEventSlim();
            // Uses a 20 ms interval; the wait allows two seconds before the test fails.
            var timer = new Scheduler().SetTimer(20, (s, e) => fired.Set());

            Assert.True(fired.Wait(2000));
            // A fresh Scheduler disposes the timer, so disposal does not depend on the instance
            // that created it.
            new Scheduler().DisposeTimer(timer);
        }

        [Fact]
        public void SchedulerRejectsInvalidIntervalHandlerAndTimer()
        {
            var scheduler = new Scheduler();
            // Assert.Throws matches the exact type, so these checks require a plain Exception and
            // not a subclass.
            Assert.Equal("Timer interval is invalid", Assert.Throws<Exception>(() => scheduler.SetTimer(0, (s, e) => { })).Message);
            Assert.Equal("Timer elapsed event handler is invalid", Assert.Throws<Exception>(() => scheduler.SetTimer(10, null)).Message);
            Assert.Throws<Exception>(() => scheduler.StopTimer(null));
            Assert.Throws<Exception>(() => scheduler.StartTimer(null));
            Assert.Throws<Exception>(() => scheduler.ResetTimer(null));
            Assert.Throws<Exception>(() => scheduler.DisposeTimer(null));
        }

        [Fact]
        public void Log4NetLoggerLogsAtEachLevelAndUnknownAsWarning()
        {
            var appender = new MemoryAppender();
            // Captures events from the repository of Log4NetLogger's assembly; the filter by
            // logger name below ignores events from other loggers.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log4NetLogger).Assembly), appender);
            var logger = new Log4NetLogger("TestLogger");

            // The array mixes LogType members with 99, so the levels are ints, and 99 serves as
            // the unknown level.
            foreach (var level in new[] { LogType.INFO, LogType.CRITICAL, LogType.ERROR, LogType.DEBUG, LogType.WARNING, LogType.EVENTS, LogType.LOG_ALWAYS, 99 })
                logger.Log(level, "message " + level);

            // CRITICAL maps to FATAL, while EVENTS, LOG_ALWAYS and the unknown 99 all fall back to
            // WARN.
            Assert.Equal(new[] { "INFO", "FATAL", "ERROR", "DEBUG", "WARN", "WARN", "WARN", "WARN" },
                appender.GetEvents().Where(e => e.LoggerName == "TestLogger").Select(e => e.Level.Name));
        }

        [Fact]
        public void AzureLoggerTracksPropertiesThatShareAKey()
        {
            var logger = new AzureLogger("Development", false, "", "00000000-0000-0000-0000-000000000000");
            var source = new Dictionary<string, string> { { "Source", "A" } };
            var sameKey = new Dictionary<string, string> { { "Source", "B" } };

            // Record.Exception returns null when nothing is thrown, so both calls must accept two
            // dictionaries that share the Source key.
            Assert.Null(Record.Exception(() => logger.TrackException(new Exception("failed"), source, sameKey)));
            Assert.Null(Record.Exception(() => logger.TrackEvent("event", source, sameKey)));
        }

        [Theory]
        [InlineData("mAry ann", "1", "MARY ANN")]
        [InlineData("mAry ann", "2", "mary ann")]
        [InlineData("mAry ann", "3", "Mary Ann")]
        [InlineData("mAry ann", "4", "mAry ann")]
        [InlineData("mAry ann", "upper", "mAry ann")]
        [InlineData("mAry ann", null, "mAry ann")]
        [InlineData(null, "1", "")]
        public void CasedStringAppliesTheCaseType(string value, string caseType, string expected)
        {
            // Codes 1 to 3 give upper case, lower case and per-word title case. Code 4, an unknown
            // code or null leave the value unchanged, and a null value gives an empty string.
            Assert.Equal(expected, value.CasedString(caseType));
        }
    }
}
