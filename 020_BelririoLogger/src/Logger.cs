using System;
using System.IO;
using System.Threading;

namespace Belririo.Logger
{
    /// <summary>
    /// Levels of the log messages, from the most detailed to the most important. A message is
    /// written when its level is not below the level that the log file was set to.
    /// </summary>
    public enum LogLevel
    {
        All         = 0,
        Trace       = 1,
        Details     = 2,
        METHOD      = 3,
        Debug       = 4,
        DEBUG       = Debug,
        XML         = 5,
        XML_MESSAGE = XML,
        Speech      = 6,
        Info        = 7,
        INFORMATION = Info,
        TALL        = 8,
        Warning     = 9,
        Important   = 10,
        Error       = 11,
        ERROR       = Error
    }

    /// <summary>
    /// The process-wide log: timed lines into one file, and a clean-up that removes the older
    /// log files of the same name beside it at CleanUpAt and every CleanUpInterval after.
    /// </summary>
    public class Logger
    {
        private static readonly object  m_oLock             = new object();
        private static StreamWriter     m_oWriter;
        private static string           m_strFileName;
        private static LogLevel         m_eLevel            = LogLevel.All;
        private static DateTime         m_dtCleanUpAt       = DateTime.MaxValue;
        private static TimeSpan         m_tsCleanUpInterval = TimeSpan.Zero;
        private static TimeSpan         m_tsCleanUpOlderThan = TimeSpan.MaxValue;
        private static Timer            m_oCleanUpTimer;

        private Logger()
        {
        }

        public static void SetFileLogTo(string strFileName)
        {
            SetFileLogTo(strFileName, LogLevel.All);
        }

        public static void SetFileLogTo(string strFileName, LogLevel eLevel)
        {
            lock (m_oLock)
            {
                CloseLogFile();
                m_oWriter = new StreamWriter(new FileStream(strFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                m_oWriter.AutoFlush = true;
                m_strFileName = Path.GetFullPath(strFileName);
                m_eLevel = eLevel;
            }
        }

        public static void CloseLogFile()
        {
            lock (m_oLock)
            {
                if (m_oWriter != null)
                    m_oWriter.Close();
                m_oWriter = null;
            }
        }

        public static void LogMessage(LogLevel eLevel, string strMessage)
        {
            lock (m_oLock)
            {
                if (m_oWriter == null || eLevel < m_eLevel)
                    return;
                m_oWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + eLevel + "] " + strMessage);
            }
        }

        /// <summary>The first time of the clean-up; later ones follow every CleanUpInterval.</summary>
        public static DateTime CleanUpAt
        {
            get { return m_dtCleanUpAt; }
            set { m_dtCleanUpAt = value; ScheduleCleanUp(); }
        }

        public static TimeSpan CleanUpInterval
        {
            get { return m_tsCleanUpInterval; }
            set { m_tsCleanUpInterval = value; ScheduleCleanUp(); }
        }

        /// <summary>Log files last written longer ago than this are removed by the clean-up.</summary>
        public static TimeSpan CleanUpOlderThan
        {
            get { return m_tsCleanUpOlderThan; }
            set { m_tsCleanUpOlderThan = value; }
        }

        private static void ScheduleCleanUp()
        {
            lock (m_oLock)
            {
                if (m_oCleanUpTimer != null)
                    m_oCleanUpTimer.Dispose();
                m_oCleanUpTimer = null;
                if (m_dtCleanUpAt == DateTime.MaxValue)
                    return;

                DateTime dtNext = m_dtCleanUpAt;
                if (m_tsCleanUpInterval > TimeSpan.Zero)
                    while (dtNext < DateTime.Now)
                        dtNext += m_tsCleanUpInterval;
                if (dtNext < DateTime.Now)
                    return;

                m_oCleanUpTimer = new Timer(delegate { CleanUp(); ScheduleCleanUp(); }, null,
                    dtNext - DateTime.Now, TimeSpan.FromMilliseconds(-1));
            }
        }

        /// <summary>
        /// Removes the log files in the current log's folder whose names start as its name does
        /// (up to the first digit) and that were last written longer ago than CleanUpOlderThan.
        /// </summary>
        public static void CleanUp()
        {
            lock (m_oLock)
            {
                if (m_strFileName == null || m_tsCleanUpOlderThan == TimeSpan.MaxValue)
                    return;
                string strName = Path.GetFileName(m_strFileName);
                int nDigit = strName.IndexOfAny("0123456789".ToCharArray());
                string strPrefix = nDigit < 0 ? Path.GetFileNameWithoutExtension(strName) : strName.Substring(0, nDigit);
                DateTime dtLimit = DateTime.Now - m_tsCleanUpOlderThan;
                foreach (string strFile in Directory.GetFiles(Path.GetDirectoryName(m_strFileName), strPrefix + "*" + Path.GetExtension(strName)))
                {
                    if (Path.GetFullPath(strFile) == m_strFileName || File.GetLastWriteTime(strFile) >= dtLimit)
                        continue;
                    try
                    {
                        File.Delete(strFile);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }
}
