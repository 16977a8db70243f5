/*
 * Test harness shared by the test projects. EngineRun starts the engine once per process in a
 * fresh temp folder and points its SMTP relay at SmtpSink. SmtpSink is a small SMTP server on
 * loopback that keeps each mail it gets. Tests read EngineRun.Folder first to start the engine,
 * then use Sink.WaitFor to check what the engine sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Belririo.AML.Engine;

namespace Tests.Shared
{
    /// <summary>
    /// Starts the engine once per test process, as the service does, in a new folder holding the
    /// install folder's start files; its mail goes to the loopback SMTP sink.
    /// </summary>
    public static class EngineRun
    {
        /// <summary>
        /// Sink is declared before Folder, so it is listening and its port is known by the time the
        /// static constructor sets the relay variable.
        /// </summary>
        public static readonly SmtpSink Sink = new SmtpSink();
        public static readonly string Folder = NewFolder();

        static EngineRun()
        {
            // The relay variable is set before AML.Init, so it is in place when the engine starts.
            Environment.SetEnvironmentVariable("QUAVITIA_SMTP_RELAY", "127.0.0.1:" + Sink.Port);
            // The three start files must exist in the test's base directory, or File.Copy throws
            // and the engine never starts.
            foreach (string strName in new string[] { "Cache.config", "HTMLSafeTags", "WebServer.config" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strName), Path.Combine(Folder, strName));
            AML.Init(Folder);
        }

        public static string NewFolder()
        {
            // The GUID makes each folder unique; the trailing separator lets callers append names
            // directly.
            string strFolder = Path.Combine(Path.GetTempPath(), "aml-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder + Path.DirectorySeparatorChar;
        }
    }

    /// <summary>An SMTP peer on loopback that keeps every mail it is given.</summary>
    public class SmtpSink
    {
        public class Mail
        {
            public string From;
            /// <summary>
            /// Gets one entry per RCPT TO, holding the raw text after the colon, angle brackets
            /// included.
            /// </summary>
            public List<string> To = new List<string>();
            public string Data;
        }

        private readonly TcpListener m_oListener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Shared between the connection threads and WaitFor, so every access takes a lock on it.
        /// </summary>
        public readonly List<Mail> Received = new List<Mail>();
        /// <summary>
        /// The listener binds port 0, and the constructor stores the port the system chose.
        /// </summary>
        public int Port;

        public SmtpSink()
        {
            m_oListener.Start();
            Port = ((IPEndPoint)m_oListener.LocalEndpoint).Port;
            Thread oThread = new Thread(Accept);
            oThread.IsBackground = true;
            oThread.Start();
        }

        /// <summary>Waits up to a minute for a mail to the address whose text contains strText.</summary>
        public Mail WaitFor(string strTo, string strText)
        {
            // Polls every 200 ms for 60 seconds and searches all stored mails each time, so a mail
            // received before the call also matches. Mails are never removed, so tests need unique
            // addresses or texts. The address match ignores case, the text match does not, and
            // null is returned on timeout.
            for (DateTime dtEnd = DateTime.Now.AddSeconds(60); DateTime.Now < dtEnd; Thread.Sleep(200))
                lock (Received)
                    foreach (Mail oMail in Received)
                        if (oMail.To.Exists(s => s.IndexOf(strTo, StringComparison.OrdinalIgnoreCase) >= 0) && oMail.Data.Contains(strText))
                            return oMail;
            return null;
        }

        private void Accept()
        {
            while (true)
            {
                // Each connection gets its own background thread, so neither the accept loop nor
                // process exit waits on it.
                TcpClient oClient = m_oListener.AcceptTcpClient();
                new Thread(() => Serve(oClient)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient oClient)
        {
            using (oClient)
            {
                // Code page 28591, Latin-1, maps each byte to one character, so 8-bit content
                // passes through unchanged.
                Encoding oLatin1 = Encoding.GetEncoding(28591);
                StreamReader oIn = new StreamReader(oClient.GetStream(), oLatin1);
                StreamWriter oOut = new StreamWriter(oClient.GetStream(), oLatin1) { AutoFlush = true, NewLine = "\r\n" };
                oOut.WriteLine("220 sink");
                Mail oMail = new Mail();
                string strLine;
                while ((strLine = oIn.ReadLine()) != null)
                {
                    string strCommand = strLine.ToUpperInvariant();
                    // Commands are matched in upper case, but the value is cut from the original
                    // line; 10 is the length of "MAIL FROM:".
                    if (strCommand.StartsWith("MAIL FROM:")) oMail.From = strLine.Substring(10).Trim();
                    else if (strCommand.StartsWith("RCPT TO:")) oMail.To.Add(strLine.Substring(8).Trim());
                    else if (strCommand == "DATA")
                    {
                        oOut.WriteLine("354 go on");
                        StringBuilder oData = new StringBuilder();
                        while ((strLine = oIn.ReadLine()) != null && strLine != ".")
                            oData.Append(strLine.StartsWith("..") ? strLine.Substring(1) : strLine).Append("\r\n");
                        oMail.Data = oData.ToString();
                        lock (Received)
                            Received.Add(oMail);
                        // A fresh Mail is started for the next transaction on the same connection.
                        oMail = new Mail();
                    }
                    else if (strCommand == "QUIT") { oOut.WriteLine("221 bye"); break; }
                    // Every other command, and the end of DATA, gets 250; QUIT leaves the loop
                    // before reaching this line.
                    oOut.WriteLine("250 ok");
                }
            }
        }
    }
}
