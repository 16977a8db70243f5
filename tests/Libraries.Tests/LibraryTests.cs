using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Belririo.Dictionary;
using Belririo.POP3.Client;
using Belririo.Win32;
using Microsoft.Win32;
using Xunit;

namespace Libraries.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void RegistryKeysAreCreatedWrittenAndReadBack()
        {
            Registry.CurrentUser.CreateSubKey("Software").Close();
            string strPath = @"HKEY_CURRENT_USER\Software\BelririoTests\" + Guid.NewGuid().ToString("N") + @"\Settings";
            using (RegistryKey oKey = RegistryKeys.GetOrCreateKey(strPath, true))
                oKey.SetValue("Installed", "yes");
            using (RegistryKey oKey = RegistryKeys.GetOrCreateKey(strPath))
                Assert.Equal("yes", oKey.GetValue("Installed"));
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
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            Thread oPeer = new Thread(() => ServePOP3(oListener, strMail, 2));
            oPeer.IsBackground = true;
            oPeer.Start();

            POP3Structure sPOP3 = new POP3Structure();
            sPOP3.Server = "127.0.0.1";
            sPOP3.Port = nPort;
            sPOP3.Login = "list";
            sPOP3.Password = "secret";
            POPClient oClient = new POPClient();
            Assert.Equal(POPClient.ConnectStatus.OK, oClient.Connect(sPOP3));
            Assert.Equal(1, oClient.GetNumberOfEmails());
            Assert.Equal("uid-1", oClient.GetMessageUID(1));
            Assert.StartsWith(strMail, Encoding.ASCII.GetString(oClient.Retrieve(1)));
            Assert.True(oClient.Delete(1));
            oClient.Disconnect();

            sPOP3.Password = "wrong";
            Assert.Equal(POPClient.ConnectStatus.InvalidPassword, new POPClient().Connect(sPOP3));
            oListener.Stop();
        }

        private static void ServePOP3(TcpListener oListener, string strMail, int nSessions)
        {
            for (int i = 0; i < nSessions; i++)
            {
                using (TcpClient oClient = oListener.AcceptTcpClient())
                {
                    StreamReader oIn = new StreamReader(oClient.GetStream(), Encoding.ASCII);
                    StreamWriter oOut = new StreamWriter(oClient.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    oOut.WriteLine("+OK ready");
                    string strLine;
                    while ((strLine = oIn.ReadLine()) != null)
                    {
                        string strCommand = strLine.Split(' ')[0].ToUpper();
                        if (strCommand == "PASS" && strLine != "PASS secret") { oOut.WriteLine("-ERR denied"); break; }
                        else if (strCommand == "STAT") oOut.WriteLine("+OK 1 " + strMail.Length);
                        else if (strCommand == "UIDL") oOut.Write("+OK\r\n1 uid-1\r\n.\r\n");
                        else if (strCommand == "LIST") oOut.Write("+OK\r\n1 " + strMail.Length + "\r\n.\r\n");
                        else if (strCommand == "RETR") oOut.Write("+OK\r\n" + strMail + "\r\n.\r\n");
                        else oOut.WriteLine("+OK");
                        if (strCommand == "QUIT") break;
                    }
                }
            }
        }
    }
}
