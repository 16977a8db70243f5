/*
 * Tests that mail dropped into the engine's pickup folder is handled as a list post: it reaches
 * every member, or it is refused, reported or held for a moderator. Drop writes an .eml file with
 * x-sender and x-receiver envelope lines, runs one folder scan and checks that the file moved to
 * Processed. NewList creates a list through RemoteController and attaches members by direct
 * subscription. Each test then waits on the shared SmtpSink for a mail to an address that contains
 * a given text. The static constructor has to run first, because it sets how the engine starts.
 */
using System;
using System.IO;
using Belririo.AML.Engine;
using Tests.Shared;
using Xunit;

namespace Mail.Tests
{
	public class ListPostTests
	{
		static ListPostTests()
		{
			// The remoting port is fixed, so a running server would stop the start: the calls go in-process.
			RemoteController.DoInit = false;
			// Reading EngineRun.Folder runs EngineRun's static constructor, which calls AML.Init,
			// so DoInit has to be set to false before this line.
			Assert.NotNull(EngineRun.Folder);
		}

		/// <summary>Drops a mail into the pickup folder, lets the engine pick it up (one scan at a time) and returns the file name.</summary>
		internal static string Drop(string strFrom, string strTo, string strSubject, string strBody, string strHeaders = null)
		{
			// EngineRun.Folder ends in a directory separator, so "Pickup" becomes a subfolder of
			// the engine folder.
			string strFolder = EngineRun.Folder + "Pickup";
			Directory.CreateDirectory(strFolder);
			// The "N" format gives 32 hex digits without dashes, so each drop gets a unique file
			// name and, by default, a unique Message-ID.
			string strName = Guid.NewGuid().ToString("N") + ".eml";
			// A null strHeaders adds a Message-ID and a plain-text Content-Type, while "" leaves
			// both out; the blank line after the headers separates them from the body.
			File.WriteAllText(Path.Combine(strFolder, strName), "x-sender: " + strFrom + "\r\nx-receiver: " + strTo + "\r\nFrom: " + strFrom
				+ "\r\nTo: " + strTo + "\r\nSubject: " + strSubject + "\r\n" + (strHeaders ?? "Message-ID: <" + strName + "@mail.test>\r\nContent-Type: text/plain\r\n") + "\r\n" + strBody + "\r\n");
			// Every scan in these tests takes the same lock on the shared sink, so two scans of
			// the Pickup folder never run at once.
			lock (EngineRun.Sink)
				AML.GetNewMessagesFromFolder(strFolder);
			// If the scan did not take the file, it is not in Processed and the drop fails here.
			Assert.True(File.Exists(Path.Combine(strFolder, "Processed", strName)));
			return strName;
		}

		/// <summary>
		/// Unknown addresses become new members, and each one is attached with direct subscription;
		/// the caller sets moderation or size limits on the returned list.
		/// </summary>
		internal static List NewList(string strList, params string[] aMembers)
		{
			RemoteController oRemote = new RemoteController();
			List oList = oRemote.CreateNewList(strList);
			foreach (string strMember in aMembers)
				oRemote.FindOrCreateMemberByEmail(strMember).AttachToList(oList.ID, false).SubscriptionMethod = SubscribeMethod.Direct;
			return oList;
		}

		[Fact]
		public void PostToAListReachesEachMember()
		{
			NewList("post@lists.test", "ann@post.test", "bob@post.test").ModerationMode = List.ModerationModes.NotModerated;
			string strName = Drop("ann@post.test", "post@lists.test", "Hello", "Distinctive post body");
			// The author is also a member, so she gets her own post back.
			Assert.NotNull(EngineRun.Sink.WaitFor("ann@post.test", "Distinctive post body"));
			Assert.NotNull(EngineRun.Sink.WaitFor("bob@post.test", "Distinctive post body"));

			// A file whose name is already in Processed is taken in all the same.
			string strFolder = EngineRun.Folder + "Pickup";
			File.Copy(Path.Combine(strFolder, "Processed", strName), Path.Combine(strFolder, strName));
			lock (EngineRun.Sink)
				AML.GetNewMessagesFromFolder(strFolder);
			Assert.False(File.Exists(Path.Combine(strFolder, strName)));
		}

		[Fact]
		public void PostsWithoutMessageIdOrContentTypeKeepTheirText()
		{
			List oList = NewList("bare@lists.test", "ann@bare.test", "bob@bare.test");
			oList.ModerationMode = List.ModerationModes.NotModerated;
			// Passing "" leaves out Message-ID and Content-Type, so both bare posts go in with
			// neither header.
			Drop("ann@bare.test", "bare@lists.test", "One", "First bare body", "");
			Drop("ann@bare.test", "bare@lists.test", "Two", "Second bare body", "");
			// The two web posts go in after the bare ones; the waits that follow check that each
			// bare body still arrives under its own text.
			foreach (string strText in new string[] { "First web body", "Second web body" })
				AML.Instance.ProcessWebMessage(new IncomingWebMessageTuple(new RemoteController().FindMemberByEmail("ann@bare.test"), new List[] { oList }, "Web", strText));
			Assert.NotNull(EngineRun.Sink.WaitFor("bob@bare.test", "Second web body"));
			Assert.NotNull(EngineRun.Sink.WaitFor("bob@bare.test", "First bare body"));
			Assert.NotNull(EngineRun.Sink.WaitFor("bob@bare.test", "Second bare body"));
		}

		[Fact]
		public void MailToAnUnknownListIsReported()
		{
			Drop("eve@unknown.test", "nolist@lists.test", "Anyone?", "Text");
			Assert.NotNull(EngineRun.Sink.WaitFor("eve@unknown.test", "no list with the address nolist@lists.test"));
		}

		[Fact]
		public void PostOverTheSizeLimitIsRefused()
		{
			// The 400-byte body alone is over the 300-byte limit, whatever the headers add, and
			// the refusal quotes that limit.
			NewList("small@lists.test", "ann@small.test").MaxMailSize = 300;
			Drop("ann@small.test", "small@lists.test", "Long one", new string('x', 400));
			Assert.NotNull(EngineRun.Sink.WaitFor("ann@small.test", "at most 300 bytes"));
		}

		[Fact]
		public void PostFromANonMemberIsRefused()
		{
			// Only ann is a member, so eve, the sender, is refused.
			NewList("closed@lists.test", "ann@closed.test");
			Drop("eve@closed.test", "closed@lists.test", "Let me in", "Text");
			Assert.NotNull(EngineRun.Sink.WaitFor("eve@closed.test", "you may not post to"));
		}

		[Fact]
		public void FirstPostWaitsForTheModerator()
		{
			List oList = NewList("moderated@lists.test", "ann@moderated.test", "mod@moderated.test");
			// The list keeps its default moderation mode, and mod gets moderator rights before the
			// post is dropped.
			new RemoteController().FindMemberByEmail("mod@moderated.test").GetSubsriptionSettings(oList).Permission = ListPermission.Moderator;
			Drop("ann@moderated.test", "moderated@lists.test", "Held post", "Text");
			Assert.NotNull(EngineRun.Sink.WaitFor("mod@moderated.test", "The message \"Held post\" from"));
			Assert.NotNull(EngineRun.Sink.WaitFor("ann@moderated.test", "was passed to the moderators"));
		}
	}
}
