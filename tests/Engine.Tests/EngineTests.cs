using System;
using System.Collections;
using System.IO;
using Belririo.AML.Engine;
using Tests.Shared;
using Xunit;

namespace Engine.Tests
{
    public class EngineTests
    {
        [Fact]
        public void TablesKeepAListAndAMemberAcrossReopening()
        {
            // A fresh GUID folder gives each run empty tables, so the reopen below can only find
            // rows this test wrote.
            string strData = Path.Combine(Path.GetTempPath(), "aml-" + Guid.NewGuid().ToString("N"), "Data");
            Directory.CreateDirectory(strData);
            Database oDatabase = new Database(strData);
            int nList = (int)oDatabase.CreateList("news@lists.test")["ID"];
            int nMember = (int)oDatabase.CreateMember("reader@mail.test", "Reader")["ID"];
            // The database is disposed before it is reopened, so the lookups prove the rows were
            // persisted rather than held in memory.
            oDatabase.Dispose();

            oDatabase = new Database(strData);
            Assert.Equal(nList, (int)oDatabase.FindListByEmail("news@lists.test")["ID"]);
            Assert.Equal(nMember, (int)oDatabase.FindMemberByEmail("reader@mail.test")["ID"]);
            Assert.Null(oDatabase.FindMemberByEmail("nobody@mail.test"));
            oDatabase.Dispose();
        }

        [Fact]
        public void StartWritesConfigTablesAndAdminAndServesRemoting()
        {
            string strFolder = EngineRun.Folder;
            Assert.True(File.Exists(strFolder + "AML.cfg"));
            Assert.True(Directory.GetFiles(strFolder + "Data").Length > 0);
            Assert.NotEmpty(File.ReadAllText(strFolder + "AdminPassword.txt"));
            Assert.NotNull(Member.FindByEmail("admin@aml.belririo"));

            // The test passes only while the engine listens for remoting on this port.
            RemoteController oRemote = (RemoteController)Activator.GetObject(typeof(RemoteController), "tcp://127.0.0.1:20004/RemoteController.rem");
            Assert.True(System.Runtime.Remoting.RemotingServices.IsTransparentProxy(oRemote));
            // Activator.GetObject only builds a proxy, and this call makes the first real round
            // trip to the server.
            Assert.NotNull(oRemote.ToString());
        }
    }
}
