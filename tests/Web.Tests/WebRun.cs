/*
 * Starts the web site once for a test run, and provides a browser-like client for it. The static
 * constructor copies install/Web to a new temp folder and points its WebClient.config at the
 * engine's remoting port. It then starts LorroLix.exe under mono on a free port. It retries a GET
 * of Login.aspx up to 100 times, 300 ms apart, until the server answers. Client keeps the last
 * response in Body and Page. Submit rebuilds the form from that Body, so every Submit must follow
 * a Get, Post or earlier Submit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Tests.Shared;

namespace Web.Tests
{
    /// <summary>
    /// The engine started in-process (EngineRun) and LorroLix.exe serving a temp copy of install/Web
    /// on a free port, its pages reaching the engine by remoting on the port of WebServer.config.
    /// </summary>
    public static class WebRun
    {
        public static readonly string Url;
        /// <summary>
        /// A new GUID in the name gives each run its own folder, so the copy never meets existing
        /// files.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "amlweb-" + Guid.NewGuid().ToString("N"));
        static Process m_oLorroLix;

        static WebRun()
        {
            string strBin = AppDomain.CurrentDomain.BaseDirectory;
            // The install tree is found three levels above the test binaries.
            Copy(Path.GetFullPath(Path.Combine(strBin, "../../../install/Web")), Root);
            // Takes the first port="digits" in the engine's WebServer.config.
            string strPort = Regex.Match(File.ReadAllText(Path.Combine(EngineRun.Folder, "WebServer.config")), "port=\"(\\d+)\"").Groups[1].Value;
            string strClient = Path.Combine(Root, "WebClient.config");
            // Every ":digits/" in the client config gets that port, so the pages connect to the
            // engine this test run started.
            File.WriteAllText(strClient, Regex.Replace(File.ReadAllText(strClient), ":\\d+/", ":" + strPort + "/"));

            // Port 0 lets the system choose a free port. The listener is stopped at once so
            // LorroLix can bind the same port.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            Url = "http://127.0.0.1:" + nPort + "/";
            m_oLorroLix = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(strBin, "LorroLix.exe") + "\" " + nPort + " -1 \"" + Root + "\"") { UseShellExecute = false });
            // xunit runs the tests in their own domain, whose unload raises DomainUnload and no ProcessExit.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => { try { m_oLorroLix.Kill(); m_oLorroLix.WaitForExit(); Directory.Delete(Root, true); } catch { } };
            // The first visit compiles the pages and, with no last access yet, logs the admin in once.
            for (int i = 0; i < 100; i++)
                try { new Client().Get("Login.aspx"); break; }
                catch (WebException) { System.Threading.Thread.Sleep(300); }
        }

        /// <summary>
        /// Copies recursively: files first, then each subfolder into a folder of the same name.
        /// </summary>
        static void Copy(string strFrom, string strTo)
        {
            Directory.CreateDirectory(strTo);
            foreach (string strFile in Directory.GetFiles(strFrom))
                File.Copy(strFile, Path.Combine(strTo, Path.GetFileName(strFile)));
            foreach (string strDir in Directory.GetDirectories(strFrom))
                Copy(strDir, Path.Combine(strTo, Path.GetFileName(strDir)));
        }

        /// <summary>
        /// Read from disk on each use and trimmed, so a trailing newline in the file is not part of
        /// the password.
        /// </summary>
        public static string AdminPassword { get { return File.ReadAllText(Path.Combine(EngineRun.Folder, "AdminPassword.txt")).Trim(); } }
    }

    /// <summary>A browser stand-in: keeps cookies, posts a page's form back with its current values.</summary>
    public class Client
    {
        /// <summary>
        /// Shared by every request of this client, so session and login cookies carry over from one
        /// page to the next.
        /// </summary>
        readonly CookieContainer m_oCookies = new CookieContainer();
        /// <summary>
        /// Each request overwrites these. Page is the final path and query without the leading
        /// slash, after redirects.
        /// </summary>
        public string Body, Page;

        public string Get(string strPage) { return Send(strPage, null, null); }

        public string Login(string strEmail, string strPassword)
        {
            return Post("Login.aspx", "Email", strEmail, "Password", strPassword, "LogIn", "Log in");
        }

        /// <summary>GETs the page, then submits its form.</summary>
        public string Post(string strPage, params string[] aFields)
        {
            // Getting the page first means the form is posted with the server's current values and
            // hidden state.
            Get(strPage);
            return Submit(null, aFields);
        }

        /// <summary>Posts the form of the page last got back to it with its current values and the named
        /// fields set (null removes one); with aFile, as a multipart form with aFile as the input "Picture".</summary>
        public string Submit(byte[] aFile, params string[] aFields)
        {
            // aFields is read as name, value pairs. A null value removes the field, for example to
            // leave a checkbox unchecked.
            Dictionary<string, string> oForm = Fields(Body);
            for (int i = 0; i < aFields.Length; i += 2)
                if (aFields[i + 1] == null) oForm.Remove(aFields[i]); else oForm[aFields[i]] = aFields[i + 1];
            // The form goes back to the address it came from, including its query string.
            return Send(Page, oForm, aFile);
        }

        /// <summary>
        /// Collects what a browser would send. Inputs are taken except submit, file and image.
        /// Checkboxes and radios are taken only when "checked" appears, with "on" when they have no
        /// value. A select takes its option marked selected, or otherwise its first value. A
        /// textarea takes its decoded contents. Buttons are left out, so the caller chooses which
        /// button was pressed by naming it in aFields.
        /// </summary>
        static Dictionary<string, string> Fields(string strHtml)
        {
            Dictionary<string, string> oForm = new Dictionary<string, string>();
            foreach (Match oInput in Regex.Matches(strHtml, "<input [^>]*name=\"([^\"]+)\"[^>]*>"))
            {
                bool bCheck = Regex.IsMatch(oInput.Value, "type=\"(checkbox|radio)\"");
                Match oValue = Regex.Match(oInput.Value, "value=\"([^\"]*)\"");
                if (!Regex.IsMatch(oInput.Value, "type=\"(submit|file|image)\"") && (!bCheck || oInput.Value.Contains("checked")))
                    oForm[WebUtility.HtmlDecode(oInput.Groups[1].Value)] = oValue.Success ? WebUtility.HtmlDecode(oValue.Groups[1].Value) : bCheck ? "on" : "";
            }
            foreach (Match oSelect in Regex.Matches(strHtml, "<select name=\"([^\"]+)\".*?</select>", RegexOptions.Singleline))
            {
                // This only matches when selected="selected" comes just before the value attribute
                // in the option.
                Match oSelected = Regex.Match(oSelect.Value, "selected=\"selected\" value=\"([^\"]*)\"");
                oForm[WebUtility.HtmlDecode(oSelect.Groups[1].Value)] = WebUtility.HtmlDecode((oSelected.Success ? oSelected : Regex.Match(oSelect.Value, "value=\"([^\"]*)\"")).Groups[1].Value);
            }
            foreach (Match oArea in Regex.Matches(strHtml, "<textarea [^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                oForm[WebUtility.HtmlDecode(oArea.Groups[1].Value)] = WebUtility.HtmlDecode(oArea.Groups[2].Value);
            return oForm;
        }

        string Send(string strPage, Dictionary<string, string> oForm, byte[] aFile)
        {
            // A page name is resolved against WebRun.Url, while a full http address is used as it
            // is.
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(strPage.StartsWith("http") ? strPage : WebRun.Url + strPage);
            oRequest.CookieContainer = m_oCookies;
            // Two minutes allows for the pages being compiled on first use.
            oRequest.Timeout = 120000;
            if (oForm != null)
            {
                oRequest.Method = "POST";
                // The boundary is fixed, and it must match the separator written into the body
                // below.
                oRequest.ContentType = aFile == null ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=xx-boundary";
                // Multipart text in Latin-1 keeps the file's bytes as they are.
                string strBody = aFile == null
                    ? string.Join("&", oForm.Select(o => Uri.EscapeDataString(o.Key) + "=" + Uri.EscapeDataString(o.Value)))
                    : string.Concat(oForm.Select(o => "--xx-boundary\r\nContent-Disposition: form-data; name=\"" + o.Key + "\"\r\n\r\n" + o.Value + "\r\n"))
                        + "--xx-boundary\r\nContent-Disposition: form-data; name=\"Picture\"; filename=\"me.jpg\"\r\nContent-Type: image/jpeg\r\n\r\n"
                        + Encoding.GetEncoding(28591).GetString(aFile) + "\r\n--xx-boundary--\r\n";
                // The URL-encoded body is sent as UTF-8. Latin-1 maps each byte 0–255 to a single
                // character and back, so the multipart body keeps the file bytes unchanged.
                byte[] aBody = (aFile == null ? Encoding.UTF8 : Encoding.GetEncoding(28591)).GetBytes(strBody);
                using (Stream oStream = oRequest.GetRequestStream())
                    oStream.Write(aBody, 0, aBody.Length);
            }
            // HttpWebRequest follows redirects by default and throws WebException on error
            // statuses, so a failed page fails the calling test.
            using (HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse())
            using (StreamReader oReader = new StreamReader(oResponse.GetResponseStream()))
            {
                Page = oResponse.ResponseUri.AbsolutePath.TrimStart('/') + oResponse.ResponseUri.Query;
                return Body = oReader.ReadToEnd();
            }
        }
    }
}
