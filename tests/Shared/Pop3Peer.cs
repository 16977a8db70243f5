/*
 * A POP3 server for tests that listens on loopback and serves one connection at a time on a
 * background thread. Each connection gets a greeting, then every command line is recorded in Seen
 * and handled by its first word, upper-cased. Login state and pending deletions belong to the
 * connection. Deletions change Mails only when that connection sends QUIT, so a connection that
 * drops without QUIT leaves the mailbox as it was.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>A POP3 mailbox on loopback: one login, deletes committed on QUIT; keeps each command line.</summary>
    public class Pop3Peer
    {
        private readonly TcpListener m_oListener;
        private readonly string m_strPassword;
        public readonly List<string> Mails;
        /// <summary>
        /// Every received line is appended here under a lock on the list itself, from the serving
        /// thread.
        /// </summary>
        public readonly List<string> Seen = new List<string>();
        public readonly int Port;

        public Pop3Peer(int nPort, string strPassword, params string[] aMails)
        {
            m_strPassword = strPassword;
            Mails = new List<string>(aMails);
            m_oListener = new TcpListener(IPAddress.Loopback, nPort);
            m_oListener.Start();
            // The port is read back from the listener, so passing 0 for nPort gives the port the
            // system chose.
            Port = ((IPEndPoint)m_oListener.LocalEndpoint).Port;
            // A background thread does not keep the test process alive once the tests end.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            // Connections are handled strictly one after another: the next accept happens only
            // after the previous client is disposed.
            while (true)
                using (TcpClient oClient = m_oListener.AcceptTcpClient())
                {
                    StreamReader oIn = new StreamReader(oClient.GetStream(), Encoding.ASCII);
                    StreamWriter oOut = new StreamWriter(oClient.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    oOut.WriteLine("+OK ready");
                    // Reset for each connection, so a new connection must log in again and starts
                    // with no pending deletions.
                    bool bLogged = false;
                    List<int> aDeleted = new List<int>();
                    string strLine;
                    while ((strLine = oIn.ReadLine()) != null)
                    {
                        lock (Seen) Seen.Add(strLine);
                        string[] aWords = strLine.Split(' ');
                        string strCommand = aWords[0].ToUpper();
                        // The listing is built for every command but sent only for UIDL or LIST.
                        // UIDL gives "uid-N" and LIST gives each mail's length in characters; for
                        // mails "ab" and "cde", LIST sends "1 2" and "2 3".
                        StringBuilder oList = new StringBuilder("+OK\r\n");
                        for (int i = 0; i < Mails.Count; i++)
                            oList.Append(i + 1).Append(' ').Append(strCommand == "UIDL" ? "uid-" + (i + 1) : Mails[i].Length.ToString()).Append("\r\n");
                        if (strCommand == "QUIT")
                        {
                            // Numbers are 1-based. Removing from the highest number down keeps the
                            // lower indices valid: after DELE 3 and DELE 1 on three mails, index 2
                            // is removed, then index 0.
                            aDeleted.Sort();
                            for (int i = aDeleted.Count - 1; i >= 0; i--) Mails.RemoveAt(aDeleted[i] - 1);
                            oOut.WriteLine("+OK bye");
                            break;
                        }
                        else if (strCommand == "USER") oOut.WriteLine("+OK");
                        else if (strCommand == "PASS") oOut.WriteLine((bLogged = aWords[1] == m_strPassword) ? "+OK" : "-ERR denied");
                        else if (!bLogged) oOut.WriteLine("-ERR log in first");
                        else if (strCommand == "STAT") oOut.WriteLine("+OK " + Mails.Count + " 0");
                        else if (strCommand == "UIDL" || strCommand == "LIST") oOut.Write(oList.Append(".\r\n"));
                        else if (strCommand == "RETR") oOut.Write("+OK\r\n" + Mails[int.Parse(aWords[1]) - 1] + ".\r\n");
                        else { if (strCommand == "DELE") aDeleted.Add(int.Parse(aWords[1])); oOut.WriteLine("+OK"); }
                    }
                }
        }
    }
}
