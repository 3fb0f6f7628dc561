/*
 * Runs one theory against four loggers, each given as a setter for its static switch and its
 * WriteLog method. It checks that nothing is written while the switch is off, that each line is
 * appended with a parseable time before the message, and that the log folder is created. It also
 * checks that a failure comes back as returned text rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Each row pairs a lambda that sets one class's LogSwitch with that class's WriteLog, so
        /// one test body covers all four loggers.
        /// </summary>
        public static IEnumerable<object[]> Loggers()
        {
            yield return new object[] { (Func<bool, bool>)(on => CLF20FeatureReceiver.Logger.LogSwitch = on), (Func<string, string, string>)CLF20FeatureReceiver.Logger.WriteLog };
            yield return new object[] { (Func<bool, bool>)(on => CLF20WebAppReceiver.Logger.LogSwitch = on), (Func<string, string, string>)CLF20WebAppReceiver.Logger.WriteLog };
            yield return new object[] { (Func<bool, bool>)(on => METATagsGenerator.Logger.LogSwitch = on), (Func<string, string, string>)METATagsGenerator.Logger.WriteLog };
            yield return new object[] { (Func<bool, bool>)(on => LorveLix.Logger.LogSwitch = on), (Func<string, string, string>)LorveLix.Logger.WriteLog };
        }

        [Theory]
        [MemberData(nameof(Loggers))]
        public void WriteLogAppendsTimedLinesOnlyWhenSwitchedOnAndReturnsErrors(Func<bool, bool> setSwitch, Func<string, string, string> writeLog)
        {
            // The GUID makes both the folder and its logs subfolder new on every run, so the
            // Directory.Exists check proves WriteLog created them.
            string folder = Path.Combine(Path.GetTempPath(), "clf20-log-" + Guid.NewGuid().ToString("N"), "logs");
            string logFile = folder + "\\log.txt";
            try
            {
                setSwitch(false);
                Assert.Equal("", writeLog("off", logFile));
                Assert.False(File.Exists(logFile));

                setSwitch(true);
                Assert.Equal("", writeLog("first", logFile));
                Assert.Equal("", writeLog("second", logFile));
                Assert.True(Directory.Exists(folder));
                string[] lines = File.ReadAllLines(logFile);
                Assert.Equal(2, lines.Length);
                Assert.EndsWith(": second", lines[1]);
                // Cutting the ': first' suffix leaves the time prefix, which must parse and lie
                // within a minute of now.
                Assert.True(DateTime.Now - DateTime.Parse(lines[0].Substring(0, lines[0].Length - ": first".Length)) < TimeSpan.FromMinutes(1));

                // The folder of this file would be the log file itself: the error comes back as text.
                Assert.NotEqual("", writeLog("blocked", logFile + "\\nested.txt"));
            }
            finally
            {
                // The switch is static and shared with other tests, so it is turned off even when
                // an assertion fails.
                setSwitch(false);
            }
        }
    }
}
