/*
 * Tests the engine's tables, its templates and its startup. The first three tests each open a
 * Database on a new temporary data folder, fill it through its Create and Change methods, and read
 * rows back as Hashtables keyed by upper-case column names such as "ID". The reopening test
 * disposes the first Database before opening a second one on the same folder, so the second can
 * only see what the first one stored. The last test checks the engine that EngineRun from
 * Tests.Shared has started.
 */
using System;
using System.Collections;
using System.IO;
using Belririo.AML.Engine;
using Belririo.AML.Engine.Templates;
using Tests.Shared;
using Xunit;

namespace Engine.Tests
{
    public class EngineTests
    {
        static string NewDataFolder()
        {
            // A GUID folder name gives each test its own tables, so the tests can run in any order
            // without seeing each other's rows. The tables go in a "Data" subfolder beneath it.
            string strData = Path.Combine(Path.GetTempPath(), "aml-" + Guid.NewGuid().ToString("N"), "Data");
            Directory.CreateDirectory(strData);
            return strData;
        }

        [Fact]
        public void TablesKeepAListAndAMemberAcrossReopening()
        {
            string strData = NewDataFolder();
            Database oDatabase = new Database(strData);
            // The create calls return the new row, and its "ID" is the key that the finds must
            // return after reopening.
            int nList = (int)oDatabase.CreateList("news@lists.test")["ID"];
            int nMember = (int)oDatabase.CreateMember("reader@mail.test", "Reader")["ID"];
            oDatabase.Dispose();

            oDatabase = new Database(strData);
            Assert.Equal(nList, (int)oDatabase.FindListByEmail("news@lists.test")["ID"]);
            Assert.Equal(nMember, (int)oDatabase.FindMemberByEmail("reader@mail.test")["ID"]);
            Assert.Null(oDatabase.FindMemberByEmail("nobody@mail.test"));
            oDatabase.Dispose();
        }

        [Fact]
        public void PagesHoldTheAskedCountAndOnlyPublicListsAreCounted()
        {
            Database oDatabase = new Database(NewDataFolder());
            // Five members and five lists are made. Lists 0, 1 and 2 get Public "1" and lists 3
            // and 4 get "0", so three lists are public.
            for (int i = 0; i < 5; i++)
            {
                oDatabase.CreateMember("reader" + i + "@mail.test", "Reader");
                int nList = (int)oDatabase.CreateList("news" + i + "@lists.test")["ID"];
                oDatabase.ChangeMember(Tables.List, nList, "Public", i < 3 ? "1" : "0");
            }
            // A page starting at 0 and asking for 2 of the 5 rows must hold exactly 2. The public
            // page likewise asks for 2 of the 3 public lists.
            Assert.Equal(2, oDatabase.GetMembers(0, 2).Count);
            Assert.Equal(2, oDatabase.GetLists(0, 2).Count);
            Assert.Equal(2, oDatabase.GetPublicLists(0, 2).Count);
            Assert.Equal(3, oDatabase.CountPublicLists());
            oDatabase.Dispose();
        }

        [Fact]
        public void MergeDeliveryResultsAndNewSubscriptionsKeepTheirMembersData()
        {
            Database oDatabase = new Database(NewDataFolder());
            int nKept = (int)oDatabase.CreateMember("Kept@Mail.test", "Kept")["ID"];
            int nMerged = (int)oDatabase.CreateMember("merged@mail.test", "Merged")["ID"];
            int nKeptGrouping = (int)oDatabase.CreateGrouping()["ID"], nMergedGrouping = (int)oDatabase.CreateGrouping()["ID"];
            // Each member is made the Recipient of one grouping, so the merge below has a row of
            // each member's to keep or drop.
            oDatabase.ChangeMember(Tables.Grouping, nKeptGrouping, "Recipient", nKept);
            oDatabase.ChangeMember(Tables.Grouping, nMergedGrouping, "Recipient", nMerged);
            oDatabase.MergeMemberMessages(nKept, nMerged);
            Assert.NotNull(oDatabase.GetGroupingInfo(nKeptGrouping));
            Assert.Null(oDatabase.GetGroupingInfo(nMergedGrouping));

            // A failed delivery counts against the address whatever the case it was stored in.
            Assert.True(oDatabase.SendingEmailResult(nKept, "Kept@Mail.test", false));
            Assert.Equal(1, (int)((Hashtable)oDatabase.GetMembersEmails(nKept)[0])["FAILURES"]);

            // A subscription is dated when it is made, not when the list's default settings were.
            int nList = (int)oDatabase.CreateList("news@lists.test")["ID"];
            oDatabase.CreateMemberListSettings(nList, 0);
            // The key joins the list ID and the member ID, each right-aligned to 10 characters.
            // For list 1 and member 0 that gives nine spaces, "1", nine spaces and "0". The row is
            // backdated to 2001.
            oDatabase.ChangeMember(Tables.MemberListSettings, nList.ToString().PadLeft(10) + "0".PadLeft(10), "Subscribed", new DateTime(2001, 1, 1));
            // The kept member's new row must be dated within the last hour, so a date copied from
            // the backdated row would fail.
            Assert.True((DateTime)oDatabase.CreateMemberListSettings(nList, nKept)["SUBSCRIBED"] > DateTime.Now.AddHours(-1));
            oDatabase.Dispose();
        }

        [Fact]
        public void SetSubjectTakesItsBlockOrElseItsValue()
        {
            // GetTemplate takes only the file name and looks in Template.TemplateFolder, so the
            // file is written there under a unique name.
            string strFile = Path.Combine(Template.TemplateFolder, "SetSubject-" + Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(strFile, "=AML=SetSubject==For =AML=ToAddr/==.=AML=/SetSubject==Body =AML=SetSubject/==");
            try
            {
                Hashtable oContext = new Hashtable();
                oContext["Subject"] = "System report";
                oContext["RecipientEmail"] = "reader@mail.test";
                string strBody = Template.GetTemplate(Path.GetFileName(strFile)).Process(oContext);
                // The block's text, with ToAddr filled from RecipientEmail, replaces the Subject
                // in the context. The block itself adds nothing to the body.
                Assert.Equal("For reader@mail.test.", oContext["Subject"]);
                // The self-closing SetSubject has no value, so the body carries error text in its
                // place after "Body ".
                Assert.StartsWith("Body  The element 'SetSubject' doesnot contain value", strBody);
            }
            finally
            {
                // The file is deleted in finally so that a failed assert does not leave it in the
                // shared template folder.
                File.Delete(strFile);
            }
        }

        [Fact]
        public void StartWritesConfigTablesAndAdminAndServesRemoting()
        {
            string strFolder = EngineRun.Folder;
            // File names are appended to Folder directly, so Folder ends with a separator.
            Assert.True(File.Exists(strFolder + "AML.cfg"));
            Assert.True(Directory.GetFiles(strFolder + "Data").Length > 0);
            Assert.NotEmpty(File.ReadAllText(strFolder + "AdminPassword.txt"));
            Assert.NotNull(Member.FindByEmail("admin@aml.belririo"));

            // GetObject only builds a proxy for the TCP URL. The server is reached through it only
            // when a method is called, as ToString is below.
            RemoteController oRemote = (RemoteController)Activator.GetObject(typeof(RemoteController), "tcp://127.0.0.1:20004/RemoteController.rem");
            Assert.True(System.Runtime.Remoting.RemotingServices.IsTransparentProxy(oRemote));
            Assert.NotNull(oRemote.ToString());
        }
    }
}
