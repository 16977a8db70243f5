/*
 * Starts LorroLix.exe under mono on a free port, serving a temp folder with a one-line aspx page
 * and the Catonet.exe and Interop.WebSvrASP.dll binaries in its bin. It polls until the page
 * answers, then checks the computed sum, the echoed query value and a 404 for a file that does not
 * exist. The server process and folder are always removed afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Web.Tests
{
    public class WebTests
    {
        /// <summary>
        /// Port 0 lets the system choose; the listener is stopped so the server can take the same
        /// port.
        /// </summary>
        static int FreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return nPort;
        }

        /// <summary>
        /// An error status returns its code with a null body. A WebException without a response,
        /// such as a refused connection, is not caught here, so the caller can retry it.
        /// </summary>
        static HttpStatusCode Get(string strUrl, out string strBody)
        {
            try
            {
                using (HttpWebResponse oResponse = (HttpWebResponse)WebRequest.Create(strUrl).GetResponse())
                using (StreamReader oReader = new StreamReader(oResponse.GetResponseStream()))
                {
                    strBody = oReader.ReadToEnd();
                    return oResponse.StatusCode;
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                strBody = null;
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void LorroLixRunsAspxPageThroughCatonetAndAnswers404ForMissingFile()
        {
            string strBin = AppDomain.CurrentDomain.BaseDirectory;
            string strRoot = Path.Combine(Path.GetTempPath(), "webroot" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(strRoot, "bin"));
            foreach (string strFile in new[] { "Catonet.exe", "Interop.WebSvrASP.dll" })
                File.Copy(Path.Combine(strBin, strFile), Path.Combine(strRoot, "bin", strFile));
            File.WriteAllText(Path.Combine(strRoot, "Sum.aspx"),
                "<%@ Page Language=\"C#\" %><html><body>Sum=<%= 2 + 3 %> <%= Request.QueryString[\"q\"] %></body></html>");

            int nPort = FreePort();
            Process oLorroLix = Process.Start(new ProcessStartInfo("mono",
                "\"" + Path.Combine(strBin, "LorroLix.exe") + "\" " + nPort + " -1 \"" + strRoot + "\"") { UseShellExecute = false });
            try
            {
                string strUrl = "http://127.0.0.1:" + nPort + "/";
                string strBody = null;
                // Stays 0 if every attempt fails, so the status assertion reports the failure.
                HttpStatusCode eStatus = 0;
                // The server needs a moment to listen; ASP.NET compiles the page on the first request.
                for (int i = 0; i < 100; i++)
                {
                    // Up to 100 tries, 200 ms apart, give the server about 20 seconds to start
                    // listening.
                    try { eStatus = Get(strUrl + "Sum.aspx?q=hi", out strBody); break; }
                    catch (WebException) { System.Threading.Thread.Sleep(200); }
                }
                Assert.Equal(HttpStatusCode.OK, eStatus);
                Assert.Contains("Sum=5 hi", strBody);
                // Returning 404 instead of throwing depends on Get's filter for responses that
                // carry an error status.
                Assert.Equal(HttpStatusCode.NotFound, Get(strUrl + "Missing.aspx", out strBody));
            }
            finally
            {
                // Done in finally so the server is stopped and the folder deleted even when an
                // assertion fails.
                oLorroLix.Kill();
                oLorroLix.WaitForExit();
                Directory.Delete(strRoot, true);
            }
        }
    }
}
