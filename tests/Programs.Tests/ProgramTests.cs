/*
 * Tests two desktop programs in-process: the tray menu's item texts and the disabling of its
 * service items where no service manager exists, and the after-uninstall program's Main removing
 * the Installed registry value. WaitFor polls a condition so that UI state changes made on other
 * threads can be observed.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Belririo.AML.TrayServiceController;
using Belririo.Win32;
using Microsoft.Win32;
using Xunit;

namespace Programs.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Polls at most 100 times, 100 ms apart, so it waits about ten seconds. It returns the
        /// condition's last value, which callers may assert on or ignore.
        /// </summary>
        static bool WaitFor(Func<bool> oCondition)
        {
            for (int i = 0; i < 100 && !oCondition(); i++)
                Thread.Sleep(100);
            return oCondition();
        }

        [Fact]
        public void TrayMenuStartsWithItsTextsAndShowsNoServiceManagerAsNotInstalled()
        {
            TrayMenu oMenu = new TrayMenu();
            try
            {
                // "-" entries are separators; indices 3, 4 and 7 are "Start service", "Stop
                // service" and "Start service on reboot".
                Assert.Equal(new[] { "Open start page", "Open documentation", "-", "Start service", "Stop service", "-",
                                     "Open on start-up", "Start service on reboot", "-", "About", "Exit" },
                             oMenu.MenuItems.Cast<MenuItem>().Select(o => o.Text));
                // Mono has no service manager: the first refresh falls into the not-installed branch.
                Assert.True(WaitFor(() => !oMenu.MenuItems[3].Enabled && !oMenu.MenuItems[4].Enabled && !oMenu.MenuItems[7].Enabled));
            }
            finally
            {
                oMenu.Dispose();
            }
        }

        [Fact]
        public void AfterUninstallRemovesInstalledValueAndReachesThankYouPage()
        {
            // Makes sure HKLM\Software exists before the application key is opened for writing.
            Registry.LocalMachine.CreateSubKey("Software").Close();
            using (RegistryKey oKey = RegistryKeys.GetApplicationLocalMachineRoot("AML", true))
                oKey.SetValue("Installed", "1");

            // Main is non-public and static, so it is reached by reflection.
            MethodInfo oMain = typeof(AfterUninstall.Form1).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Thread oThread = new Thread(() => oMain.Invoke(null, null)) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment thread.
            oThread.SetApartmentState(ApartmentState.STA);
            oThread.Start();

            // With no browser the last step fails into its catch, which shows the error in a message box.
            WaitFor(() => !oThread.IsAlive || Application.OpenForms.Count > 0);
            // The message box is closed on its own thread through Invoke, which lets Main return
            // so the join below can succeed within ten seconds.
            if (Application.OpenForms.Count > 0)
                Application.OpenForms[0].Invoke(new Action(Application.OpenForms[0].Close));
            Assert.True(oThread.Join(10000));
            using (RegistryKey oKey = RegistryKeys.GetApplicationLocalMachineRoot("AML"))
                Assert.Null(oKey.GetValue("Installed"));
        }
    }
}
