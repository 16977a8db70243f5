/*
 * Runs database backups on a schedule with one static timer that starts disarmed and fires only
 * after CountNextBackup arms it. A backup, whether started by the timer or called directly, stops
 * the engine, copies the database directory's files into the backup directory and restarts the
 * engine. If PostBackup.bat is present, it then runs that file and waits up to an hour for it.
 * Afterwards it arms the timer again for the next slot. Both public methods lock on the timer, so
 * a backup and a rescheduling never overlap.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Belririo.Logger;
using System.IO;
using System.Diagnostics;

namespace Belririo.AML.Engine
{
    /// Class Overview: This timer class uses the .NET System.Threading.Timer class 
    /// to perform scheduled backups of the database directory. 
    internal class BackupingTimer
    {
        /// <summary>
        /// Private, so the class is never instantiated; all of its state and methods are static.
        /// </summary>
        private BackupingTimer()
        {
        }

        /// <summary>
        /// Adapts the timer's TimerCallback signature; the state argument is ignored, as the timer
        /// is created with null state.
        /// </summary>
        private static void BackupNow(Object oObjectInfo)
        {
            BackupNow();
        }// end BackupNow() method

        /// <summary>
        /// Global timer for scheduled backups
        /// Initiate state to stopped
        /// </summary>
        private static Timer m_oTimer = new Timer(new TimerCallback(BackupNow), null, -1, -1);

        /// <summary>
        /// Built by plain string concatenation, so the file name is appended to ApplicationPath
        /// with no separator inserted.
        /// </summary>
        private static String POST_BACKUP_BATCH = AML.ApplicationPath + "PostBackup.bat";

        /// <summary>
        /// Can be called directly as well as by the timer; either way it reschedules the timer when
        /// it finishes.
        /// </summary>
        public static void BackupNow()
        {
            // Every step, including the wait for the batch file, runs under this lock, so a
            // concurrent call or a CountNextBackup can block for up to an hour.
            lock (m_oTimer)
            {
                // stop the timer
                m_oTimer.Change(-1, -1);

                // Failures are only logged here, so control still reaches CountNextBackup and the
                // schedule carries on after a failed backup.
                try
                {
                    Logger.Logger.LogMessage(Belririo.Logger.LogLevel.TALL, "Engine: Backuping started at " + DateTime.Now);

                    // Stop the engine
                    AML.StopEngine();
                    // The inner finally restarts the engine even when copying throws; the
                    // exception then reaches the outer catch.
                    try
                    {

                    // Make backup
                    String backupPath = Path.GetFullPath(Path.Combine(AML.ApplicationPath, AML.Instance.BackupDirectory));
                    // Does nothing when the directory already exists.
                    Directory.CreateDirectory(backupPath);
                    // Only files at the top level are taken; subdirectories of the database
                    // directory are not copied.
                    String[] files = Directory.GetFiles(AML.DatabaseDirectory);
                    foreach (String file in files)
                    {
                        // Overwriting is enabled, so each backup replaces the previous copy of a
                        // same-named file, while copies of files since deleted from the database
                        // remain.
                        File.Copy(file, backupPath + Path.DirectorySeparatorChar + Path.GetFileName(file), true);
                    }

                    }
                    finally
                    {
                        // Restart the engine
                        AML.StartEngine();
                    }

                    Logger.Logger.LogMessage(Belririo.Logger.LogLevel.TALL, "Engine: Backuping finished at " + DateTime.Now);

                    if (File.Exists(POST_BACKUP_BATCH))
                    {
                        Logger.Logger.LogMessage(Belririo.Logger.LogLevel.TALL, "Engine: Post backup batch file started (" + POST_BACKUP_BATCH + ")");

                        // Stays null when Process.Start throws; the wait below then throws on
                        // null, and its empty catch swallows that.
                        Process proc = null;
                        try
                        {
                            // Outside Windows a .bat is no program of its own: the shell runs it.
                            ProcessStartInfo procInfo = Path.DirectorySeparatorChar == '\\' ? new System.Diagnostics.ProcessStartInfo(POST_BACKUP_BATCH) : new System.Diagnostics.ProcessStartInfo("/bin/sh", "\"" + Path.GetFullPath(POST_BACKUP_BATCH) + "\"");
                            procInfo.CreateNoWindow = true;
                            procInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                            procInfo.UseShellExecute = false;
                            proc = Process.Start(procInfo);
                        }
                        catch (Exception e)
                        {
                            Logger.Logger.LogMessage(Belririo.Logger.LogLevel.TALL, "Engine: Post backup thrown Exception: " + e.Message);
                            Logger.Logger.LogMessage(Belririo.Logger.LogLevel.DEBUG, "Engine: Post backup Stack: " + e.StackTrace);
                        }
                        finally
                        {
                            // Wait for backup file to exit, max 1 hour
                            try
                            {
                                // 3,600,000 ms is one hour; WaitForExit returns false only on
                                // timeout, and then the process is killed.
                                if (proc.WaitForExit(3600000)==false)
                                {
                                    proc.Kill();
                                }
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        Logger.Logger.LogMessage(Belririo.Logger.LogLevel.TALL, "Engine: Post backup batch file not found (" + POST_BACKUP_BATCH + ")");
                    }
                }
                catch (Exception e)
                {
                    Logger.Logger.LogMessage(Belririo.Logger.LogLevel.TALL, "Engine: Backuping failed and throws Exception: " + e.Message);
                    Logger.Logger.LogMessage(Belririo.Logger.LogLevel.DEBUG, "Engine: Backuping Stack: " + e.StackTrace);
                }

                // Count next backuping period
                CountNextBackup();
            }
        }// end BackupNow() method

        /// <summary>
        /// Set the timer to the next scheduled backup
        /// </summary>
        public static void CountNextBackup()
        {
            // Shares the lock with BackupNow, so rescheduling cannot interleave with a running
            // backup.
            lock (m_oTimer)
            {
                DateTime theDate = DateTime.Now;
                // Used as the hour of day; it must be within 0 to 23 or the DateTime constructor
                // throws.
                Int32 time = AML.Instance.BackupTimeSelection;
                long dueTime;
                switch (AML.Instance.BackupDaysSelection)
                {
                    case AML.BackupDays.Daily:
                        // Moving to tomorrow when the hour has been reached keeps the target
                        // strictly in the future, so dueTime stays positive. At 14:30 with time 2
                        // the target is tomorrow 02:00 (about 11.5 hours away); at 01:10 it is
                        // today 02:00 (50 minutes); at 02:05 it is tomorrow again.
                        if (theDate.Hour >= time) { theDate = theDate.AddDays(1); }

                        theDate = new DateTime(theDate.Year, theDate.Month, theDate.Day, time, 0, 0);

                        dueTime = theDate.Ticks - DateTime.Now.Ticks;

                        break;

                    case AML.BackupDays.Sunday:
                        if (theDate.Hour >= time) { theDate = theDate.AddDays(1); }
                        // Steps forward one day at a time until the weekday matches. On Wednesday
                        // at 10:00 with time 22, the hour has not passed, so the loop reaches
                        // Friday for Friday and gives Friday 22:00.
                        while (theDate.DayOfWeek != DayOfWeek.Sunday) { theDate = theDate.AddDays(1); }
                        theDate = new DateTime(theDate.Year, theDate.Month, theDate.Day, time, 0, 0);

                        dueTime = theDate.Ticks - DateTime.Now.Ticks;

                        break;

                    case AML.BackupDays.Friday:
                        if (theDate.Hour >= time) { theDate = theDate.AddDays(1); }
                        while (theDate.DayOfWeek != DayOfWeek.Friday) { theDate = theDate.AddDays(1); }
                        theDate = new DateTime(theDate.Year, theDate.Month, theDate.Day, time, 0, 0);

                        dueTime = theDate.Ticks - DateTime.Now.Ticks;

                        break;

                    case AML.BackupDays.Monday:
                        if (theDate.Hour >= time) { theDate = theDate.AddDays(1); }
                        while (theDate.DayOfWeek != DayOfWeek.Monday) { theDate = theDate.AddDays(1); }
                        theDate = new DateTime(theDate.Year, theDate.Month, theDate.Day, time, 0, 0);

                        dueTime = theDate.Ticks - DateTime.Now.Ticks;

                        break;

                    case AML.BackupDays.Tuesday:
                        if (theDate.Hour >= time) { theDate = theDate.AddDays(1); }
                        while (theDate.DayOfWeek != DayOfWeek.Tuesday) { theDate = theDate.AddDays(1); }
                        theDate = new DateTime(theDate.Year, theDate.Month, theDate.Day, time, 0, 0);

                        dueTime = theDate.Ticks - DateTime.Now.Ticks;

                        break;

                    case AML.BackupDays.Wednesday:
                        if (theDate.Hour >= time) { theDate = theDate.AddDays(1); }
                        while (theDate.DayOfWeek != DayOfWeek.Wednesday) { theDate = theDate.AddDays(1); }
                        theDate = new DateTime(theDate.Year, theDate.Month, theDate.Day, time, 0, 0);

                        dueTime = theDate.Ticks - DateTime.Now.Ticks;

                        break;

                    case AML.BackupDays.Thursday:
                        if (theDate.Hour >= time) { theDate = theDate.AddDays(1); }
                        while (theDate.DayOfWeek != DayOfWeek.Thursday) { theDate = theDate.AddDays(1); }
                        theDate = new DateTime(theDate.Year, theDate.Month, theDate.Day, time, 0, 0);

                        dueTime = theDate.Ticks - DateTime.Now.Ticks;

                        break;

                    case AML.BackupDays.Saturday:
                        if (theDate.Hour >= time) { theDate = theDate.AddDays(1); }
                        while (theDate.DayOfWeek != DayOfWeek.Saturday) { theDate = theDate.AddDays(1); }
                        theDate = new DateTime(theDate.Year, theDate.Month, theDate.Day, time, 0, 0);

                        dueTime = theDate.Ticks - DateTime.Now.Ticks;

                        break;
                    case AML.BackupDays.OnWeekdays:
                        if (theDate.Hour >= time) { theDate = theDate.AddDays(1); }
                        // Skips Saturday and Sunday. On Friday at 23:00 with time 22, the first
                        // step reaches Saturday, and the loop ends on Monday 22:00.
                        while (theDate.DayOfWeek == DayOfWeek.Saturday || theDate.DayOfWeek == DayOfWeek.Sunday) { theDate = theDate.AddDays(1); }
                        theDate = new DateTime(theDate.Year, theDate.Month, theDate.Day, time, 0, 0);

                        dueTime = theDate.Ticks - DateTime.Now.Ticks;

                        break;

                    case AML.BackupDays.Never:
                        // Minus one millisecond is the value Timer.Change treats as infinite, so
                        // this disarms the timer.
                        dueTime = -TimeSpan.TicksPerMillisecond;
                        break;

                    default:
                        // The timer is left unchanged; when called from BackupNow, it was already
                        // stopped there and remains stopped.
                        throw new ArgumentException("Unknown Digest frequency : " + AML.Instance.BackupDaysSelection);
                }

                TimeSpan periodTimeSpan = new TimeSpan(dueTime);

                // The same span serves as due time and period, but each firing runs BackupNow,
                // which stops the timer and computes a fresh span.
                m_oTimer.Change(periodTimeSpan, periodTimeSpan);
            }
        }// end CountNextBackup() method

    }// end BackupingTimer class
}
