/*
 * Tests that act as a browser on the member web pages, using Client against the site started by
 * WebRun and the engine of EngineRun. Each test creates its own members by posting addresses to
 * NewMember.aspx as the admin. It reads the new password from the welcome mail caught by
 * EngineRun.Sink, logs in with it and drives the pages. It then checks both the returned HTML and
 * the engine's stored state through Member and RemoteController. All tests add their members to
 * one list, created once.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Belririo.AML.Engine;
using Tests.Shared;
using Xunit;

namespace Web.Tests
{
    /// <summary>The members' pages in a browser's place, against the engine and LorroLix of WebRun.</summary>
    public class MemberPagesTests
    {
        /// <summary>
        /// Touching WebRun.Url runs WebRun's static constructor, which starts the web server before
        /// any test runs. The list is created once and shared by every test in the class. When Url
        /// is null, no list is created and the ID stays 0.
        /// </summary>
        static readonly int s_nList = WebRun.Url != null ? new RemoteController().CreateNewList("members@web.test").ID : 0;

        /// <summary>
        /// Each call logs in a fresh Client, so it has its own cookies and session.
        /// </summary>
        static Client Admin()
        {
            Client oAdmin = new Client();
            oAdmin.Login("admin@aml.belririo", WebRun.AdminPassword);
            return oAdmin;
        }

        /// <summary>Adds the address to the list through NewMember.aspx; returns the password its welcome mail gives.</summary>
        static string NewMember(string strEmail)
        {
            Admin().Post("NewMember.aspx?ID=" + s_nList, "Emails", strEmail, "Save", "Add");
            // Waits for the mail to this address that contains "web pages is:" and takes the token
            // after it, up to whitespace or '<'. This works for plain text and for HTML; for
            // example, "web pages is: x7Kq<br>" gives "x7Kq".
            return Regex.Match(EngineRun.Sink.WaitFor(strEmail, "web pages is:").Data, "web pages is: ([^<\\s]+)").Groups[1].Value;
        }

        static Client LoggedIn(string strEmail)
        {
            Client oClient = new Client();
            oClient.Login(strEmail, NewMember(strEmail));
            // A refused login ends on Login.aspx, because Client.Page holds the final path and
            // query after any redirects.
            Assert.False(oClient.Page.StartsWith("Login.aspx"));
            return oClient;
        }

        [Fact]
        public void LoginTakesTheAdminPasswordRefusesAWrongOneAndUnknownMemberFailsAuthorization()
        {
            Client oClient = new Client();
            oClient.Login("admin@aml.belririo", "wrong");
            Assert.StartsWith("Login.aspx", oClient.Page);
            Assert.Contains("password is wrong", oClient.Body);
            oClient.Login("admin@aml.belririo", WebRun.AdminPassword);
            Assert.Contains("value=\"admin@aml.belririo\"", oClient.Get("MemberSettings.aspx"));
            // A member ID that no member is expected to have must send even the admin to the
            // authorization failure page.
            oClient.Get("MemberSettings.aspx?ID=99999");
            Assert.Equal("AuthorizationFailed.aspx", oClient.Page);
        }

        [Fact]
        public void NewMemberLogsInAndChangesPasswordOnlyWithTheRightOldOne()
        {
            Client oAdmin = Admin();
            // An address that does not parse must be reported as not added, not just ignored.
            oAdmin.Post("NewMember.aspx?ID=" + s_nList, "Emails", "not an address", "Save", "Add");
            Assert.Contains("were not added", oAdmin.Body);

            string strPassword = NewMember("ann@web.test");
            Client oClient = new Client();
            oClient.Login("ann@web.test", strPassword);
            // Matching new passwords are still refused when the old password is wrong.
            oClient.Post("MemberPassword.aspx", "OldPasswd", "bad", "NewPasswd", "n3w", "NewPasswd2", "n3w", "Save", "Save");
            Assert.Contains("password was not changed", oClient.Body);
            oClient.Post("MemberPassword.aspx", "OldPasswd", strPassword, "NewPasswd", "n3w", "NewPasswd2", "n3w", "Save", "Save");
            Assert.Contains("password was changed", oClient.Body);
            // The new password is checked in the engine itself, not only in the page text.
            Assert.True(new RemoteController().CheckMemberPassword("ann@web.test", "n3w"));
        }

        [Fact]
        public void SettingsAreKeptAndSubscriptionsChange()
        {
            Client oClient = LoggedIn("sue@web.test");
            oClient.Post("MemberSettings.aspx", "FullName", "Sue Web", "AdaptiveFrequency", "1 hour", "SendFormat", "HTML", "Save", "Save");
            // A fresh GET is needed to prove the values were stored rather than echoed back by the
            // postback.
            oClient.Get("MemberSettings.aspx");
            Assert.Contains("value=\"Sue Web\"", oClient.Body);
            Assert.Equal(Member.SendFormats.HTML, Member.FindByEmail("sue@web.test").SendFormat);

            // Edit the list's row, pick digest delivery, update; then save the adaptive frequency.
            oClient.Post("UserSubs.aspx", "__EVENTTARGET", "UserSubsGrid$ctl02$ctl01");
            // Submit posts the form of the page in edit mode returned above, so this step depends
            // on the previous postback.
            oClient.Submit(null, "__EVENTTARGET", "UserSubsGrid$ctl02$ctl06", "UserSubsGrid$ctl02$ctl01", "Digest");
            // Post gets the page again first, so the form starts from the saved subscription
            // state.
            oClient.Post("UserSubs.aspx", "AdaptiveFrequency", "5 minutes", "Save", "Save");
            Member oMember = Member.FindByEmail("sue@web.test");
            Assert.Equal(SubscribeMethod.Digest, oMember.GetSubsriptionSettings().Single().SubscriptionMethod);
            Assert.Equal(5, oMember.AdaptiveFrequency);
        }

        [Fact]
        public void UploadedPictureIsShownInSettings()
        {
            Client oClient = LoggedIn("pic@web.test");
            // A 60x40 bitmap saved as JPEG gives a small image for the upload.
            MemoryStream oJpeg = new MemoryStream();
            using (Bitmap oBitmap = new Bitmap(60, 40))
                oBitmap.Save(oJpeg, ImageFormat.Jpeg);
            oClient.Get("MemberUploadPicture.aspx");
            // With file bytes, Submit sends a multipart form with the file as the "Picture" input.
            oClient.Submit(oJpeg.ToArray(), "Save", "Upload");
            Assert.Equal("MemberSettings.aspx", oClient.Page);
            string strSrc = Regex.Match(oClient.Body, "id=\"MembersPicture\" src=\"(photos/[^\"]+_photo.jpg)\"").Groups[1].Value;
            // Client throws WebException on an error status, so this GET fails the test unless the
            // linked picture is served.
            oClient.Get(strSrc);
        }

        [Fact]
        public void MergeNeedsTheOtherAccountsPassword()
        {
            Client oClient = LoggedIn("left@web.test");
            string strPassword = NewMember("right@web.test");
            List oBeta = new RemoteController().CreateNewList("beta@web.test");
            // The second account is put on another list, so that after the merge its subscription
            // shows whether the accounts were joined.
            Member.FindByEmail("right@web.test").AttachToList(oBeta.ID, false);
            oClient.Post("MergeMember.aspx", "Mail", "right@web.test", "Password", "bad", "Save", "Merge");
            Assert.Contains("could not be merged", oClient.Body);
            oClient.Post("MergeMember.aspx", "Mail", "right@web.test", "Password", strPassword, "Save", "Merge");
            Assert.Contains("were merged", oClient.Body);
            // After the merge, both addresses resolve to the same member.
            Assert.Equal(Member.FindByEmail("left@web.test").ID, Member.FindByEmail("right@web.test").ID);
            Assert.NotNull(Member.FindByEmail("left@web.test").GetSubsriptionSettings(oBeta));
        }

        [Fact]
        public void MemberListPagesAndOpensAMember()
        {
            Client oAdmin = Admin();
            // Removing SendWelcome leaves the checkbox unchecked, so no welcome mails are sent.
            // The 25 addresses are meant to fill more than one page of the member list.
            oAdmin.Post("NewMember.aspx?ID=" + s_nList, "Emails", string.Join("\r\n", Enumerable.Range(0, 25).Select(i => "page" + i + "@web.test")), "SendWelcome", null, "Save", "Add");
            oAdmin.Get("AML/Members.aspx");
            // Finds the postback link whose text is "&gt;", the encoded ">", and posts to it to
            // move to the next page.
            oAdmin.Submit(null, "__EVENTTARGET", Regex.Match(oAdmin.Body, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">&gt;").Groups[1].Value);
            Assert.DoesNotContain("admin@aml.belririo</td>", oAdmin.Body);
            // Takes the first row's ID, its name cell and the first postback target after them.
            Match oRow = Regex.Match(oAdmin.Body, "<td>(\\d+)</td><td>([^<]+)</td>.*?__doPostBack\\(&#39;([^&]+)&#39;", RegexOptions.Singleline);
            oAdmin.Submit(null, "__EVENTTARGET", oRow.Groups[3].Value);
            Assert.Equal("MemberSettings.aspx?ID=" + oRow.Groups[1].Value, oAdmin.Page);
            Assert.Contains("value=\"" + oRow.Groups[2].Value + "\"", oAdmin.Body);
        }
    }
}
