/*
 * Tests list commands sent by mail. Each test builds lists with NewList and drops mails into the
 * engine with Drop, both from ListPostTests. It then reads the engine's answers from EngineRun's
 * SMTP sink. Expect only waits for a mail to an address holding a text. Link finds a mailto link
 * in such a mail, and Reply sends that link back as if it had been clicked. Every test uses its
 * own list and domains, so a wait on the shared sink only matches that test's mails.
 */
using System;
using System.Text.RegularExpressions;
using Belririo.AML.Engine;
using Tests.Shared;
using Xunit;
using static Mail.Tests.ListPostTests;

namespace Mail.Tests
{
	public class CommandTests
	{
		/// <summary>
		/// The sink's WaitFor gives null when no matching mail arrives, and the message then names
		/// the address and the text that were awaited.
		/// </summary>
		static void Expect(string strTo, string strText)
		{
			Assert.True(EngineRun.Sink.WaitFor(strTo, strText) != null, strTo + ": " + strText);
		}

		/// <summary>The mailto link (address, subject, body) carrying strCommand in the mail to strTo holding strText.</summary>
		static string[] Link(string strTo, string strText, string strCommand)
		{
			SmtpSink.Mail oMail = EngineRun.Sink.WaitFor(strTo, strText);
			Assert.True(oMail != null, strTo + ": " + strText);
			// The regex takes the address up to '?' or a quote, and the subject up to '&'. The
			// body comes after either '&' or the HTML-escaped '&amp;'. For example,
			// mailto:a@l?subject=S&amp;body=%7BSubscribe%3A%7D gives the body {Subscribe:}. The
			// body is decoded before the command is searched in it.
			foreach (Match oLink in Regex.Matches(oMail.Data, "mailto:([^?\"]+)\\?subject=([^&\"]*)&(?:amp;)?body=([^\"&<]*)"))
				if (Uri.UnescapeDataString(oLink.Groups[3].Value).Contains(strCommand))
					return new string[] { oLink.Groups[1].Value, Uri.UnescapeDataString(oLink.Groups[2].Value), Uri.UnescapeDataString(oLink.Groups[3].Value) };
			throw new Exception("no link with " + strCommand + " in " + oMail.Data);
		}

		/// <summary>Answers the mail to strTo holding strText with its link carrying strCommand; returns the command sent.</summary>
		static string Reply(string strTo, string strText, string strCommand)
		{
			string[] aLink = Link(strTo, strText, strCommand);
			// The answer goes from strTo to the link's address, with the link's subject and body,
			// just as a mail program would send it.
			Drop(strTo, aLink[0], aLink[1], aLink[2]);
			// The body is returned so that callers can pull values such as a message number out of
			// the command.
			return aLink[2];
		}

		/// <summary>
		/// A fresh RemoteController is made for each lookup. The member must already exist, or the
		/// calls made on the result fail.
		/// </summary>
		static Member Member(string strEmail) { return new RemoteController().FindMemberByEmail(strEmail); }

		[Fact]
		public void SubscriptionIsConfirmedByTheResentCodeAndByTheModerator()
		{
			// Anybody may subscribe here. The first command only brings a request to confirm, and
			// the join takes effect once that link is answered.
			NewList("join@lists.test").AllowToSubscribe = List.AllowToCommand.Anybody;
			Drop("joe@join.test", "join@lists.test", "Command", "{Subscribe:}");
			Reply("joe@join.test", "Please confirm your command", "{Subscribe:}");
			Expect("joe@join.test", "Welcome to the list");

			List oList = NewList("approved@lists.test", "mod@approved.test");
			Member("mod@approved.test").GetSubsriptionSettings(oList).Permission = ListPermission.Moderator;
			Drop("joe@approved.test", "approved@lists.test", "Command", "{Subscribe:}");
			Reply("joe@approved.test", "Please confirm your command", "{Subscribe:}");
			// On this list the moderator must also approve. The moderator's notice holds "asks to
			// join the list", and its {Confirm: link admits the newcomer.
			Reply("mod@approved.test", "asks to join the list", "{Confirm:");
			Expect("joe@approved.test", "Welcome to the list");

			// Where moderators answer by their address alone, the moderator's answer is confirmed
			// by a code over the whole answer.
			oList = NewList("vetted@lists.test", "mod@vetted.test");
			oList.ModerationAuthenticationRequired = AuthenticationMethod.EmailAddress;
			Member("mod@vetted.test").GetSubsriptionSettings(oList).Permission = ListPermission.Moderator;
			Drop("joe@vetted.test", "vetted@lists.test", "Command", "{Subscribe:}");
			Reply("joe@vetted.test", "Please confirm your command", "{Subscribe:}");
			Reply("mod@vetted.test", "asks to join the list", "{Confirm:");
			Reply("mod@vetted.test", "Please confirm your command", "{Confirm:");
			Expect("joe@vetted.test", "Welcome to the list");

			// Where only the supervisor may add members, a newcomer is refused.
			NewList("shut@lists.test").AllowToSubscribe = List.AllowToCommand.Supervisor;
			Drop("joe@shut.test", "shut@lists.test", "Command", "{Subscribe:}");
			Expect("joe@shut.test", "You cannot join the list");
		}

		[Fact]
		public void UnsubscriptionSaysGoodbye()
		{
			NewList("leave@lists.test", "joe@leave.test");
			Drop("joe@leave.test", "leave@lists.test", "Command", "{Unsubscribe:}");
			Reply("joe@leave.test", "Please confirm your command", "{Unsubscribe:}");
			Expect("joe@leave.test", "You have left the list");
		}

		[Fact]
		public void ModeratorApprovesAndDisapprovesHeldPosts()
		{
			List oList = NewList("held@lists.test", "ann@held.test", "mod@held.test");
			Member("mod@held.test").GetSubsriptionSettings(oList).Permission = ListPermission.Moderator;
			Drop("ann@held.test", "held@lists.test", "Good post", "Approved text");
			Drop("ann@held.test", "held@lists.test", "Bad post", "Disapproved text");
			Reply("mod@held.test", "The message \"Bad post\"", "{Disapprove:");
			Reply("mod@held.test", "The message \"Good post\"", "{Approve:");
			// The approved post reaches the moderator as a member of the list, with its text
			// followed by CRLF and <BR>.
			Expect("mod@held.test", "Approved text\r\n<BR>");
			Reply("mod@held.test", "The message \"Bad post\"", "{Approve:");
			Expect("mod@held.test", "were already rejected");
			// 99999 stands for a message number that no earlier post in the test has taken.
			Drop("mod@held.test", "held@lists.test", "Command", "{Approve:99999}");
			Expect("mod@held.test", "does not exist in the list");
		}

		[Fact]
		public void InfoAndPasswordAnswerTheMember()
		{
			NewList("info@lists.test", "joe@info.test");
			Drop("joe@info.test", "info@lists.test", "Command", "{Info:}");
			Reply("joe@info.test", "Please confirm your command", "{Info:}");
			Expect("joe@info.test", "You are known to the server as");
			Drop("joe@info.test", "info@lists.test", "Command", "{Password:}");
			// The confirmation is matched by its encoded command text. The wording "Please confirm
			// your command" would also match the earlier {Info:} confirmation.
			Reply("joe@info.test", "%7bPassword%3a%7d", "{Password:}");
			Expect("joe@info.test", "Your new password is");
		}

		[Fact]
		public void MessagesAreSentAgainAndOnRequest()
		{
			List oList = NewList("again@lists.test", "ann@again.test", "mod@again.test");
			Member("mod@again.test").GetSubsriptionSettings(oList).Permission = ListPermission.Moderator;
			Drop("ann@again.test", "again@lists.test", "Kept post", "Kept text");
			// The first run of digits in the Approve command is taken as the message number:
			// "{Approve:42}" gives "42".
			string strMessage = Regex.Match(Reply("mod@again.test", "The message \"Kept post\"", "{Approve:"), "[0-9]+").Value;
			Expect("ann@again.test", "Kept text\r\n<BR>");

			Drop("joe@again.test", "again@lists.test", "Command", "{GetMessage:" + strMessage + "}");
			Expect("joe@again.test", "Kept text");

			// GROUPING is read from Ann's waybill row for that message, and {ResendEmail: asks for
			// that group to be sent to her again.
			int nGrouping = (int)AML.Database.GetMemberWaybillInfo(int.Parse(strMessage), 0, Member("ann@again.test").ID)["GROUPING"];
			Drop("ann@again.test", AML.Instance.MailFromAddress, "Command", "{ResendEmail:" + nGrouping + "}");
			Reply("ann@again.test", "%7bResendEmail%3a", "{ResendEmail:");
			// The sink is polled every 200 ms for up to 30 s, until Ann holds two mails with the
			// post text: the first delivery and the resent copy.
			for (DateTime dtEnd = DateTime.Now.AddSeconds(30); EngineRun.Sink.Received.FindAll(m => m.To.Contains("<ann@again.test>") && m.Data.Contains("Kept text\r\n<BR>")).Count < 2; System.Threading.Thread.Sleep(200))
				Assert.True(DateTime.Now < dtEnd, "no second copy");
		}

		[Fact]
		public void ChangeModeSetsTheDeliveryAndRefusesAWrongMode()
		{
			List oList = NewList("mode@lists.test", "joe@mode.test");
			Drop("joe@mode.test", "mode@lists.test", "Command", "{ChangeMode:sometimes}");
			Expect("joe@mode.test", "is not valid");
			Drop("joe@mode.test", "mode@lists.test", "Command", "{ChangeMode:nomails}");
			// The change is polled for up to 10 s rather than checked once, since the setting only
			// changes once the engine has handled the mail.
			Assert.True(System.Threading.SpinWait.SpinUntil(() => Member("joe@mode.test").GetSubsriptionSettings(oList).SubscriptionMethod == SubscribeMethod.NoMails, 10000));
		}

		[Fact]
		public void OnlyTheAdminTestsTemplates()
		{
			NewList("template@lists.test", "ann@template.test");
			Drop("ann@template.test", "template@lists.test", "Sample", "Sample text");
			// Link is used rather than Reply, so the number of the held post is read from the
			// admin's notice without approving the post.
			string strMessage = Regex.Match(Link("admin@aml.belririo", "The message \"Sample\"", "{Approve:")[2], "[0-9]+").Value;
			Drop("ann@template.test", "template@lists.test", "Command", "{TestEmailTemplate:direct," + strMessage + "}");
			Expect("ann@template.test", "Only the administrator may test the templates");
			Drop("admin@aml.belririo", "template@lists.test", "Command", "{TestEmailTemplate:direct," + strMessage + "}");
			// Even the admin's template test needs its confirmation answered before the sample is
			// sent.
			Reply("admin@aml.belririo", "{TestEmailTemplate:direct," + strMessage + "}", "{TestEmailTemplate:");
			Expect("admin@aml.belririo", "Sample text\r\n<BR>");
		}

		[Fact]
		public void CommandsOfTheWrongSenderAreRefused()
		{
			NewList("rights@lists.test", "joe@rights.test");
			// Joe is refused because Approve is not open to a plain member. An unknown command is
			// named back in full in the refusal.
			Drop("joe@rights.test", "rights@lists.test", "Command", "{Approve:1}");
			Expect("joe@rights.test", "does not allow the command");
			Drop("joe@rights.test", "rights@lists.test", "Command", "{Frobnicate:}");
			Expect("joe@rights.test", "does not know the command {Frobnicate:}");
		}
	}
}
