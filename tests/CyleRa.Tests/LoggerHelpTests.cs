/*
 * Checks where LoggerHelp and SendDateMQTT.LogMessage put their text. Each test writes a fresh
 * GUID marker and then searches that day's log files for it. Read builds
 * logs/<logger>/<yyyy-MM-dd>.log under the test binary folder and returns empty text when that
 * file is absent; SendDateMQTTTests reuses it to watch the logmqtt file. The theory maps each
 * folder name passed to WriteLog to exactly one logger directory, and it expects an unknown name
 * to write nowhere.
 */
using System;
using System.IO;
using System.Linq;
using CyleRa.Helper;
using Xunit;

namespace CyleRa.Tests
{
    public class LoggerHelpTests
    {
        public static string Read(string logger)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "logs", logger, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        // 哪些 logger 的日志文件写有 marker
        private static string[] LoggersWith(string marker) =>
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "logs")).GetDirectories()
                .Select(d => d.Name).Where(l => Read(l).Contains(marker)).ToArray();

        [Theory]
        [InlineData("Info", "logsInfo")]
        [InlineData("SysErrorLog", "logsSysErrorLog")]
        [InlineData("SQL执行", "logsSql")]
        [InlineData("MESTime", "logsMEStIME")]
        [InlineData("系统报错", "logsSysErrorLogcn")]
        [InlineData("未知", null)]
        public void WriteLogGoesToTheLoggerOfItsFolderName(string direName, string logger)
        {
            string marker = Guid.NewGuid().ToString();
            LoggerHelp.WriteLog(marker, direName);
            // Comparing the whole array, rather than checking for containment, also fails when the
            // marker shows up in a second logger's file.
            Assert.Equal(logger == null ? new string[0] : new[] { logger }, LoggersWith(marker));
        }

        [Fact]
        public void WriteMqttAndWriteEXLandInTheirFiles()
        {
            string marker = Guid.NewGuid().ToString();
            LoggerHelp.WriteMqtt("mqtt " + marker);
            LoggerHelp.WriteEX("CollectionSendMessge", new InvalidOperationException("ex " + marker));
            Assert.Contains("mqtt " + marker, Read("logmqtt"));
            // The test expects the method name, then \r\n, then the exception message in the
            // logsSysErrorLog file.
            Assert.Contains("CollectionSendMessge\r\nex " + marker, Read("logsSysErrorLog"));
        }

        [Fact]
        public void LogMessageAppendsLinesToThatDaysFile()
        {
            // A new GUID folder guarantees the day's file starts empty, so exactly two lines are
            // expected.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            SendDateMQTT.LogMessage("进站", folder);
            SendDateMQTT.LogMessage("出站", folder);
            string[] lines = File.ReadAllLines(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd"), "Mylog.txt"));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(": 进站", lines[0]);
            Assert.EndsWith(": 出站", lines[1]);
            Directory.Delete(folder, true);
        }
    }
}
