/*
 * Runs a fixed cleanup sequence after uninstall: it deletes the Installed value under the AML
 * machine key, stops the AML service, unregisters its installer with InstallUtil, then opens a
 * thank-you page. Each step has its own catch-all block, so a failure never stops later steps;
 * only the last step shows its error.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Belririo.Win32;
using System.ServiceProcess;
using Belririo.AML.Engine;
using System.Runtime.InteropServices;


namespace AfterUninstall
{
  public class Form1 : Form
  {
    [STAThread]
    static void Main()
    {
      // First remove the installed value from the AML key

      try
      {
        Microsoft.Win32.RegistryKey AMLkey = RegistryKeys.GetApplicationLocalMachineRoot("AML", true);
        // DeleteValue throws when the value is absent, which the empty catch absorbs.
        AMLkey.DeleteValue("Installed");
        AMLkey.Close();
      }
      catch (Exception) {}

      // Then stop the AML service

      try
      {
        ServiceController AML = new ServiceController(Belririo.AML.Engine.AML.ServiceName);
        AML.Stop();
      }
      catch
      {}

      // Then uninstall its service

      try
      {
        // GetRuntimeDirectory returns a path ending in a separator, so plain concatenation yields
        // the InstallUtil path.
        string msbuild = RuntimeEnvironment.GetRuntimeDirectory() + "InstallUtil.exe";
        // Quoting keeps an installer path containing spaces as one argument.
        ProcessStartInfo info = new ProcessStartInfo(msbuild, "/u " + '"' + Belririo.AML.Engine.AML.ServiceInstallerLocation + '"');
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        info.CreateNoWindow = true;
        info.WindowStyle = ProcessWindowStyle.Normal;
        info.UseShellExecute = false;
        System.Diagnostics.Process build = System.Diagnostics.Process.Start(info);
        // Reading to the end blocks until InstallUtil closes its output, so this waits for the
        // uninstall.
        string outputMsBuild = build.StandardOutput.ReadToEnd();
        build.Close();
      }
      catch (Exception) { }

      // Then, close this and bring up a thank-you html page

      try
      {
        Process.Start("http://www.vendor.example/AML/AfterUnInstall.html");
      }
      catch(Exception e)
      {
        MessageBox.Show(e.Message+"\n"+e.StackTrace);
      }
    }
  }
}
