/*
 * Tests that the engine fetches mail over POP3 from a list's own account and from the server-wide
 * account, processes it and deletes it from the mailbox. It also checks that a refused login
 * leaves the mail in place and the engine running. Each Pop3Peer gets a port, a password and one
 * mail, and the tests read its Mails and Seen afterwards. Account builds the POP3 settings a list
 * uses, and Mail builds a plain RFC 822 message with a unique Message-ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Belririo.AML.Engine;
using Belririo.POP3.Client;
using Belririo.SecureMail;
using Tests.Shared;
using Xunit;

namespace POP3.Tests
{
    public class POP3Tests
    {
        [Fact]
        public void ListAndServerMailboxesAreFetchedProcessedAndDeleted()
        {
            // Reading EngineRun.Folder starts the engine once, before anything uses AML.Instance.
            Assert.NotNull(EngineRun.Folder);
            List oList = NewList("pop@lists.test", "author@mail.test");
            // Port 0 is passed in, and the list's account is then given the port the peer reports.
            Pop3Peer oListBox = new Pop3Peer(0, "secret", Mail("author@mail.test", "pop@lists.test", "Pop post", "Hello from the list box"));
            oList.POP3 = Account(oListBox.Port, "secret");
            // the server's own mailbox has no port setting: POP3's default port
            Pop3Peer oServerBox = new Pop3Peer(110, "secret", Mail("asker@mail.test", AML.Instance.MailFromAddress, "cmd", "{info:}"));
            AML.Instance.POP3Server = "127.0.0.1";
            AML.Instance.POP3User = "list";
            AML.Instance.POP3Password = "secret";

            // This one call covers both mailboxes: the list's account and the server-wide one are
            // emptied.
            AML.GetNewMessagesFromPOP3(null);

            // the list is moderated by default: its moderator is asked to approve the post
            Assert.NotNull(EngineRun.Sink.WaitFor("admin@aml.belririo", "mailto:pop@lists.test"));
            // The mail to the server's own address is handled as a command, and the sender is
            // asked to confirm it.
            Assert.NotNull(EngineRun.Sink.WaitFor("asker@mail.test", "Please confirm your command"));
            Assert.Empty(oListBox.Mails);
            Assert.Empty(oServerBox.Mails);
            AML.Instance.POP3Server = "";
        }

        [Fact]
        public void RefusedLoginLeavesTheMailAndTheEngineRunning()
        {
            Assert.NotNull(EngineRun.Folder);
            // This NewList builds the List directly and gives the member Regular permission, with
            // no subscription method.
            List oList = NewList("refused@lists.test", "author2@mail.test");
            Pop3Peer oBox = new Pop3Peer(0, "secret", Mail("author2@mail.test", "refused@lists.test", "Kept", "Kept"));
            oList.POP3 = Account(oBox.Port, "wrong");

            AML.GetNewMessagesFromPOP3(null);

            // After the wrong password the box still holds its mail, the client ended with QUIT
            // and never sent RETR.
            Assert.Single(oBox.Mails);
            Assert.Contains("QUIT", oBox.Seen);
            Assert.DoesNotContain("RETR 1", oBox.Seen);
            Assert.False(AML.Instance.EngineStopped);
            // once the password is right, the next pass empties the mailbox
            oList.POP3 = Account(oBox.Port, "secret");
            AML.GetNewMessagesFromPOP3(null);
            Assert.Empty(oBox.Mails);
        }

        private static List NewList(string strList, string strMember)
        {
            List oList = new List(strList);
            new MemberListSettings(oList.ID, Member.FindOrCreateByEmail(EmailAddressTuple.Parse(strMember)).ID).Permission = ListPermission.Regular;
            return oList;
        }

        private static POP3Structure Account(int nPort, string strPassword)
        {
            // Every account uses the loopback server and the login "list"; only the port and the
            // password differ.
            return new POP3Structure { Server = "127.0.0.1", Port = nPort, Login = "list", Password = strPassword };
        }

        private static string Mail(string strFrom, string strTo, string strSubject, string strBody)
        {
            // Unlike pickup drops, there are no x-sender or x-receiver lines; the addresses are in
            // angle brackets, and lines end in CRLF.
            return "From: <" + strFrom + ">\r\nTo: <" + strTo + ">\r\nSubject: " + strSubject + "\r\nMessage-ID: <" + Guid.NewGuid().ToString("N") + "@mail.test>\r\nContent-Type: text/plain\r\n\r\n" + strBody + "\r\n";
        }
    }
}
