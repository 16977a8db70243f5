using System.Diagnostics;
using System.IO;
using System.Linq;
using Belririo.AML.Engine;
using Belririo.Security.Cryptography;
using Tests.Shared;
using Xunit;

namespace Web.Tests
{
    /// <summary>The list and server pages in a browser's place, against the engine and LorroLix of WebRun.</summary>
    public class ListPagesTests
    {
        static Client Admin()
        {
            Client oAdmin = new Client();
            oAdmin.Login("admin@aml.belririo", WebRun.AdminPassword);
            return oAdmin;
        }

        [Fact]
        public void ListIsCreatedSetUpListedAndDeleted()
        {
            Client oAdmin = Admin();
            oAdmin.Post("ListSettings.aspx", "EmailAddress", "made@lists.test", "Name", "Made here", "FromField", "The server", "Signing", "Always",
                "ReplyToField", "The sender", "ErrorsPOP3Host", "pop.lists.test", "ErrorsPOP3User", "bounces", "ErrorsPOP3Pass", "secret", "Save", "Save");
            // Saving a new list redirects to its subscription settings page, and the new list's ID
            // is in the query string.
            Assert.StartsWith("ListSubscriptionSettings.aspx?ID=", oAdmin.Page);
            // The address holds one "=", so the text after it is the ID. For example,
            // "ListSubscriptionSettings.aspx?ID=7" gives "7".
            string strID = oAdmin.Page.Split('=')[1];
            // Submit with null posts back to the page now shown, which here is the subscription
            // settings page.
            oAdmin.Submit(null, "AllowToSubscribe", "Anybody", "CanPost", "Moderators", "Save", "Save");
            List oList = List.FindByEmail("made@lists.test");
            Assert.Equal(List.AllowToCommand.Anybody, oList.AllowToSubscribe);
            Assert.Equal(ListMembersHierarchy.Moderator, oList.CanPost);
            // The radio button labelled "The server" saves as List.FromFields.System.
            Assert.Equal(List.FromFields.System, oList.FromField);
            oAdmin.Get("ListSettings.aspx?ID=" + strID);
            Assert.Contains("value=\"The server\" checked=\"checked\"", oAdmin.Body);
            Assert.Contains("value=\"Always\" checked=\"checked\"", oAdmin.Body);
            // Saved unchanged, the page keeps what it shows and the password it does not show.
            oAdmin.Submit(null, "Save", "Save");
            Assert.Equal(List.ReplyToFields.Sender, oList.ReplyToField);
            // The three POP3 fields are joined with spaces so that one assert checks them all
            // after the second save.
            Assert.Equal("pop.lists.test bounces secret", oList.ErrorsPOP3.Server + " " + oList.ErrorsPOP3.Login + " " + oList.ErrorsPOP3.Password);

            Assert.Contains("made@lists.test", oAdmin.Get("Lists.aspx"));
            Assert.Contains("Made here", oAdmin.Get("ListInfo.aspx?ID=" + strID));
            // With Delete=true the list is deleted at once and the browser is sent back to
            // Lists.aspx.
            oAdmin.Get("DeleteList.aspx?ID=" + strID + "&Delete=true");
            Assert.Equal("Lists.aspx", oAdmin.Page);
            Assert.Null(List.FindByEmail("made@lists.test"));
        }

        [Fact]
        public void SubscribePageAddsAMemberWhoGetsAMailerPost()
        {
            Client oAdmin = Admin();
            List oList = new RemoteController().CreateNewList("post@lists.test");
            oList.AllowToSubscribe = List.AllowToCommand.Anybody;
            // What a sign-up form on another site sends: no login.
            Client oGuest = new Client();
            // The DoneOK and DoneError targets carry an encoded "?" as %3F. On success the guest
            // is sent to the DoneOK address, which the test expects without its leading slash.
            oGuest.Get("Subscribe.aspx?Send=OK&Email=reader@lists.test&NoMailList=&List1=On&List1Email=post@lists.test&DoneOK=/index.html%3Fok&DoneError=/index.html%3Ferr");
            Assert.Equal("index.html?ok", oGuest.Page);

            // The admin lists the members, edits the reader's row (the second) and picks direct delivery.
            Assert.Contains("reader@lists.test", oAdmin.Get("ListMembers.aspx?ID=" + oList.ID));
            // The first postback targets the row's first control. The second fills the row's
            // method and permission fields and targets ctl04 to save them.
            oAdmin.Submit(null, "__EVENTTARGET", "UserSubsGrid$ctl03$ctl00");
            oAdmin.Submit(null, "__EVENTTARGET", "UserSubsGrid$ctl03$ctl04", "UserSubsGrid$ctl03$ctl00", "Direct", "UserSubsGrid$ctl03$ctl03", "Never moderated");
            // Single also asserts that the reader holds exactly one subscription.
            MemberListSettings oSettings = Member.FindByEmail("reader@lists.test").GetSubsriptionSettings().Single();
            Assert.Equal(SubscribeMethod.Direct, oSettings.SubscriptionMethod);
            Assert.Equal(ListPermission.NeverModerated, oSettings.Permission);
            oGuest.Get("Subscribe.aspx?Send=OK&Email=reader@163.test&NoMailList=&List1=On&List1Email=post@lists.test&DoneOK=/index.html%3Fok&DoneError=/index.html%3Ferr");
            Assert.Equal("index.html?ok", oGuest.Page);

            oAdmin.Post("Mailer.aspx", "MailTo", "post@lists.test", "Subject", "Web post", "Text", "Posted on the Mailer page", "Save", "Send");
            Assert.NotNull(EngineRun.Sink.WaitFor("reader@lists.test", "Posted on the Mailer page"));
            // One of the two recipients is unknown, yet the post still reaches the list's members.
            oAdmin.Post("Mailer.aspx", "MailTo", "nowhere@lists.test, post@lists.test", "Subject", "Web post", "Text", "Sent to two addresses", "Save", "Send");
            Assert.NotNull(EngineRun.Sink.WaitFor("reader@lists.test", "Sent to two addresses"));
        }

        [Fact]
        public void ServerSettingsAreKeptAKeyIsRefusedAndOthersAreSentAway()
        {
            Client oAdmin = Admin();
            // A trusted CA: the page gets it from the engine by remoting, as a certificate sent by value.
            string strDir = EngineRun.Folder + "SecureMail/";
            // The assignment sets the OpenSSL folder and also passes it to CreateDirectory.
            Directory.CreateDirectory(OpenSSL.TRUSTED_CERTS_DIR = strDir + "trusted");
            Directory.CreateDirectory(OpenSSL.STORED_CERTS_DIR = strDir + "stored");
            OpenSSL.OPENSSL_EXE = "openssl";
            // WaitForExit makes ca.pem exist before it is read on the next line.
            Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 9 -subj /CN=WebTrustedCA")
                { WorkingDirectory = strDir, UseShellExecute = false }).WaitForExit();
            X509Certificate.CreateFromCertFile(strDir + "ca.pem").bTrusted = true;
            oAdmin.Post("ServerSettings.aspx", "DisplayEmailName", "Web Lists", "BackupTime", "3:00", "License", "AAAA-BBBB-CCCC-DDDD", "Save", "Save");
            oAdmin.Get("ServerSettings.aspx");
            Assert.Contains("value=\"Web Lists\"", oAdmin.Body);
            Assert.Contains("selected=\"selected\" value=\"3:00\"", oAdmin.Body);
            // The license key given is not taken: the page shows Unregistered, and the engine's
            // License is null.
            Assert.Contains("Unregistered", oAdmin.Body);
            // The trusted CA shows on the page under its common name, followed by " (".
            Assert.Contains("WebTrustedCA (", oAdmin.Body);
            Assert.Null(new RemoteController().AML.License);

            List oList = new RemoteController().CreateNewList("kept@lists.test");
            new RemoteController().FindOrCreateMemberByEmail("plain@lists.test").SetPassword("plain13");
            Client oMember = new Client();
            oMember.Login("plain@lists.test", "plain13");
            oMember.Get("ServerSettings.aspx");
            // A member who is not an admin is sent to AuthorizationFailed.aspx for server settings
            // and for deleting lists. The list must still exist afterward.
            Assert.Equal("AuthorizationFailed.aspx", oMember.Page);
            oMember.Get("DeleteList.aspx?ID=" + oList.ID + "&Delete=true");
            Assert.Equal("AuthorizationFailed.aspx", oMember.Page);
            Assert.NotNull(List.FindByEmail("kept@lists.test"));
        }
    }
}
