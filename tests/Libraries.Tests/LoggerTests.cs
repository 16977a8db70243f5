/*
 * Checks that the file logger writes only levels at or above its threshold, and that CleanUp
 * removes old files named like the service log but keeps other files.
 */
using System;
using System.IO;
using Belririo.Logger;
using Xunit;

namespace Libraries.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesLevelsAtOrAboveThresholdAndCleansUpOldLogs()
        {
            string strDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            // Both old files are three days old, past the one-day limit, so only the name pattern
            // can explain why one goes and the other stays.
            string strOld = Path.Combine(strDir, "Service_20000101000000.log");
            File.WriteAllText(strOld, "old");
            File.SetLastWriteTime(strOld, DateTime.Now.AddDays(-3));
            string strOther = Path.Combine(strDir, "WebServer.log");
            File.WriteAllText(strOther, "other");
            File.SetLastWriteTime(strOther, DateTime.Now.AddDays(-3));

            string strLog = Path.Combine(strDir, "Service_20260101000000.log");
            Logger.SetFileLogTo(strLog, LogLevel.Warning);
            // Debug is below the Warning threshold and must not reach the file; Error is above it
            // and must.
            Logger.LogMessage(LogLevel.Debug, "hidden");
            Logger.LogMessage(LogLevel.Error, "shown");
            Logger.CleanUpOlderThan = TimeSpan.FromDays(1);
            Logger.CleanUp();
            Logger.CloseLogFile();

            string strText = File.ReadAllText(strLog);
            Assert.Contains("shown", strText);
            Assert.DoesNotContain("hidden", strText);
            Assert.False(File.Exists(strOld));
            Assert.True(File.Exists(strOther));
        }
    }
}
