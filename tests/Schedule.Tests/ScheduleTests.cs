/*
 * Tests timed delivery: digests, adaptive grouping, the moderation timeout, the next-time
 * calculations and the backup timer. Post hands a raw mail for one list straight to
 * IncomingEmailProcess, with no pickup folder involved. To make a due time pass, a test writes a
 * time one minute in the past into the database record with ChangeMember and then runs the
 * builder. The Grouping table's last ID, read before and after a build, shows whether anything was
 * grouped. NextBackup reads the backup timer's due time through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Belririo.AML.Engine;
using Belririo.SecureMail;
using Tests.Shared;
using Xunit;

namespace Schedule.Tests
{
	public class ScheduleTests
	{
		/// <summary>
		/// Reading EngineRun.Folder here starts the engine before any test runs.
		/// </summary>
		private static readonly string Folder = EngineRun.Folder;

		/// <summary>
		/// The author joins each list with NeverModerated permission, so posts skip moderation
		/// unless a test changes that.
		/// </summary>
		private static List NewList(string strName, Member oReader, SubscribeMethod eMethod)
		{
			List oList = new List(strName + "@lists.test");
			oReader.AttachToList(oList.ID, false).SubscriptionMethod = eMethod;
			Member.FindOrCreateByEmail(new EmailAddressTuple("Author", "author@mail.test")).AttachToList(oList.ID, false).Permission = ListPermission.NeverModerated;
			return oList;
		}

		private static void Post(List oList, string strSubject)
		{
			// Each body is "Text of " plus the subject, so a test can find each post in a combined
			// mail.
			AML.IncomingEmailProcess(Encoding.ASCII.GetBytes("From: Author <author@mail.test>\r\nTo: " + oList.Email + "\r\nSubject: " + strSubject
				+ "\r\nContent-Type: text/plain\r\nMessage-ID: <" + Guid.NewGuid() + "@mail.test>\r\n\r\nText of " + strSubject + "\r\n"), new List[] { oList });
		}

		[Fact]
		public void DigestSubscriberGetsThePostsInOneMailWhenDue()
		{
			Member oReader = Member.FindOrCreateByEmail(new EmailAddressTuple("Reader", "digester@mail.test"));
			List oList = NewList("digest", oReader, SubscribeMethod.Digest);
			MemberListSettings oSettings = MemberListSettings.GetSettings(oList.ID, oReader.ID);
			oSettings.DigestShift = 3;
			Post(oList, "First news");
			Post(oList, "Second news");
			// If the last Grouping ID is unchanged after the build, no digest was made, because
			// the next digest is not yet due.
			int nGroupings = AML.Database.GetLastID(Tables.Grouping);
			AML.Database.BuildDigests(new NextDelegate(MemberListSettings.NextDigestCalculation));
			Assert.Equal(nGroupings, AML.Database.GetLastID(Tables.Grouping));

			AML.Database.ChangeMember(Tables.MemberListSettings, oSettings.ID, "NextDigest", DateTime.Now.AddMinutes(-1));
			AML.Database.BuildDigests(new NextDelegate(MemberListSettings.NextDigestCalculation));
			SmtpSink.Mail oMail = EngineRun.Sink.WaitFor("digester@mail.test", "Subject: Digest");
			Assert.Contains("Text of First news", oMail.Data);
			Assert.Contains("Text of Second news", oMail.Data);
			// After sending, the next digest time is the one NextDigestCalculation gives for Daily
			// with shift 3.
			Assert.Equal(MemberListSettings.NextDigestCalculation(DigestFrequency.Daily, 3), (DateTime)AML.Database.GetMemberListSettingsInfo(oList.ID, oReader.ID)["NEXTDIGEST"]);
		}

		[Fact]
		public void AdaptiveSubscriberGetsTheFirstPostAtOnceAndTheNextOnesTogether()
		{
			Member oReader = Member.FindOrCreateByEmail(new EmailAddressTuple("Adaptive Reader", "adapter@mail.test"));
			oReader.AdaptiveFrequency = 30;
			oReader.MessageAggregationMethod = Member.MessageAggregationMethods.MIMEMultiPart;
			List oList = NewList("adaptive", oReader, SubscribeMethod.Adaptive);
			// NextAdapt is in the past, so the first post goes out at once, alone and under its
			// own subject.
			AML.Database.ChangeMember(Tables.Member, oReader.ID, "NextAdapt", DateTime.Now.AddMinutes(-1));
			Post(oList, "Alone");
			AML.Database.BuildAdaptives();
			Assert.Contains("Text of Alone", EngineRun.Sink.WaitFor("adapter@mail.test", "Subject: Alone").Data);

			Post(oList, "Later one");
			Post(oList, "Later two");
			// The next adaptive time was moved ahead by the first send, so this build must group
			// nothing.
			int nGroupings = AML.Database.GetLastID(Tables.Grouping);
			AML.Database.BuildAdaptives();
			Assert.Equal(nGroupings, AML.Database.GetLastID(Tables.Grouping));
			AML.Database.ChangeMember(Tables.Member, oReader.ID, "NextAdapt", DateTime.Now.AddMinutes(-1));
			AML.Database.BuildAdaptives();
			SmtpSink.Mail oMail = EngineRun.Sink.WaitFor("adapter@mail.test", "Subject: Adaptive");
			Assert.Contains("Text of Later one", oMail.Data);
			Assert.Contains("Text of Later two", oMail.Data);
			// After the grouped mail, the next adaptive time is about 30 minutes ahead, matching
			// AdaptiveFrequency.
			Assert.InRange(Member.GetMember(oReader.ID).NextAdaptiveMail, DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(30));
		}

		[Fact]
		public void ModeratedPostGoesOutWhenItsApprovalTimeoutPasses()
		{
			Member oReader = Member.FindOrCreateByEmail(new EmailAddressTuple("Direct Reader", "direct@mail.test"));
			List oList = NewList("moderated", oReader, SubscribeMethod.Direct);
			oList.ApprovalTimeout = 1;
			// The author becomes AlwaysModerated, so this post is held for approval.
			MemberListSettings.GetSettings(oList.ID, Member.FindByEmail("author@mail.test").ID).Permission = ListPermission.AlwaysModerated;
			Post(oList, "Late approval");
			// The waybill key is the list ID and the message ID, each left-padded to 10
			// characters; for list 7 and message 42 it is "         7" plus "        42". Nothing
			// else is called, so the wait relies on the engine's own timing to send the post.
			AML.Database.ChangeMember(Tables.ListWaybill, oList.ID.ToString().PadLeft(10) + AML.Database.GetLastID(Tables.Message).ToString().PadLeft(10), "Timeout", DateTime.Now.AddMinutes(-1));
			Assert.Contains("Text of Late approval", EngineRun.Sink.WaitFor("direct@mail.test", "Subject: Late approval").Data);
		}

		[Fact]
		public void DigestAndAdaptiveTimesFollowFrequencyAndShift()
		{
			DateTime dtNow = DateTime.Now;
			DateTime dtDaily = MemberListSettings.NextDigestCalculation(DigestFrequency.Daily, 0);
			// Daily with shift 0 falls at midnight of the next day.
			Assert.Equal(dtNow.Date.AddDays(1), dtDaily);
			DateTime dtFriday = MemberListSettings.NextDigestCalculation(DigestFrequency.Friday, 23);
			Assert.Equal(DayOfWeek.Friday, dtFriday.DayOfWeek);
			Assert.InRange(dtFriday, dtNow, dtNow.AddDays(7));
			// A weekday is at most three days away, for example Friday evening to Monday, and is
			// never on a weekend.
			DateTime dtWeekday = MemberListSettings.NextDigestCalculation(DigestFrequency.OnWeekdays, 0);
			Assert.InRange(dtWeekday, dtNow, dtNow.AddDays(3));
			Assert.NotEqual(DayOfWeek.Saturday, dtWeekday.DayOfWeek);
			Assert.NotEqual(DayOfWeek.Sunday, dtWeekday.DayOfWeek);
			Assert.Throws<ArgumentException>(() => MemberListSettings.NextDigestCalculation((DigestFrequency)99, 0));

			// The bounds are taken before and after the call, so now plus 15 minutes must fall
			// between them.
			Assert.InRange(Member.NextAdaptiveCalculation(15), dtNow.AddMinutes(15), DateTime.Now.AddMinutes(15));
			Assert.Throws<ArgumentException>(() => Member.NextAdaptiveCalculation(0));
		}

		private static DateTime NextBackup()
		{
			// Reads BackupingTimer's static timer and that timer's private due time in
			// milliseconds.
			object oTimer = typeof(AML).Assembly.GetType("Belririo.AML.Engine.BackupingTimer").GetField("m_oTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			long nDue = (long)oTimer.GetType().GetField("due_time_ms", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oTimer);
			// A negative due time means nothing is scheduled and becomes MaxValue; otherwise the
			// time is counted from now.
			return nDue < 0 ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(nDue);
		}

		[Fact]
		public void BackupIsTimedByDayAndHourAndCopiesTheDataFolder()
		{
			string strBackup = EngineRun.NewFolder() + "backup";
			AML.Instance.BackupDirectory = strBackup;
			AML.Instance.BackupTimeSelection = 23;
			AML.Instance.BackupDaysSelection = AML.BackupDays.OnWeekdays;
			DateTime dtNext = NextBackup();
			// Counting from Now can land a moment before the hour, for example 22:59:59.9; adding
			// one second gives 23:00:00.9.
			Assert.Equal(23, dtNext.AddSeconds(1).Hour);
			Assert.NotEqual(DayOfWeek.Saturday, dtNext.DayOfWeek);
			Assert.InRange(dtNext, DateTime.Now, DateTime.Now.AddDays(3));
			AML.Instance.BackupDaysSelection = AML.BackupDays.Tuesday;
			Assert.Equal(DayOfWeek.Tuesday, NextBackup().AddSeconds(1).DayOfWeek);
			AML.Instance.BackupDaysSelection = AML.BackupDays.Never;
			Assert.Equal(DateTime.MaxValue, NextBackup());

			// The batch file sits in the engine folder and writes post.txt into the backup folder,
			// which shows it ran after the backup.
			File.WriteAllText(EngineRun.Folder + "PostBackup.bat", "echo done > \"" + strBackup + "/post.txt\"\n");
			BackupingTimer.BackupNow();
			Assert.True(File.Exists(Path.Combine(strBackup, "List.DBF")));
			// The backup holds every database file plus post.txt, hence the minus one.
			Assert.Equal(Directory.GetFiles(AML.DatabaseDirectory).Length, Directory.GetFiles(strBackup).Length - 1);
			Assert.True(File.Exists(Path.Combine(strBackup, "post.txt")));
		}
	}
}
