/*
 * Checks three libraries: registry keys created under a per-run path in HKEY_CURRENT_USER, the
 * default text dictionary, and the POP3 client against a local peer that serves one mail.
 */
using System;
using System.IO;
using System.Text;
using Belririo.Dictionary;
using Belririo.POP3.Client;
using Belririo.Win32;
using Microsoft.Win32;
using Tests.Shared;
using Xunit;

namespace Libraries.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void RegistryKeysAreCreatedWrittenAndReadBack()
        {
            // Opening or creating HKEY_CURRENT_USER\Software first means the test does not rest on
            // that key already being there.
            Registry.CurrentUser.CreateSubKey("Software").Close();
            // A new GUID segment on each run keeps values left by earlier runs from making the
            // read-back pass.
            string strPath = @"HKEY_CURRENT_USER\Software\BelririoTests\" + Guid.NewGuid().ToString("N") + @"\Settings";
            // The key got with true must be writable, since RegistryKey.SetValue throws on a key
            // opened read-only.
            using (RegistryKey oKey = RegistryKeys.GetOrCreateKey(strPath, true))
                oKey.SetValue("Installed", "yes");
            using (RegistryKey oKey = RegistryKeys.GetOrCreateKey(strPath))
                Assert.Equal("yes", oKey.GetValue("Installed"));
            // A first segment that names no hive is expected to throw ArgumentException rather
            // than give null.
            Assert.Throws<ArgumentException>(() => RegistryKeys.GetOrCreateKey(@"HKEY_NOWHERE\Software"));
        }

        [Fact]
        public void DefaultDictionaryTextIsFoundForAnyCaller()
        {
            Assert.Equal("Exit", DynamicTextManager.GetLCString(this, "Exit"));
            Assert.Null(DynamicTextManager.GetLCString(this, ""));
        }

        [Fact]
        public void POP3ClientCountsRetrievesAndDeletes()
        {
            const string strMail = "Subject: hi\r\n\r\nbody";
            Pop3Peer oPeer = new Pop3Peer(0, "secret", strMail + "\r\n");

            POP3Structure sPOP3 = new POP3Structure();
            sPOP3.Server = "127.0.0.1";
            sPOP3.Port = oPeer.Port;
            sPOP3.Login = "list";
            sPOP3.Password = "secret";
            POPClient oClient = new POPClient();
            Assert.Equal(POPClient.ConnectStatus.OK, oClient.Connect(sPOP3));
            Assert.Equal(1, oClient.GetNumberOfEmails());
            Assert.Equal("uid-1", oClient.GetMessageUID(1));
            // StartsWith rather than Equal, because the retrieved bytes may carry more than the
            // message itself, such as the trailing CRLF the peer was given.
            Assert.StartsWith(strMail, Encoding.ASCII.GetString(oClient.Retrieve(1)));
            Assert.True(oClient.Delete(1));
            oClient.Disconnect();

            sPOP3.Password = "wrong";
            Assert.Equal(POPClient.ConnectStatus.InvalidPassword, new POPClient().Connect(sPOP3));
        }
    }
}
