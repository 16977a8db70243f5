/*
 * Runs a tray icon whose context menu reports on and controls the Windows service named by
 * Engine.AML.ServiceName. Main opens the log file, builds the menu and runs a message loop with no
 * main form, so the process lives until the Exit item calls Application.Exit. Once a second a
 * timer calls Update, which reads the service status and two registry values, then sets the icon
 * image and which items are enabled or checked. Click handlers start or stop the service, toggle
 * the service start mode or a startup registry value, and open shortcut files, showing a busy
 * tooltip that is restored in finally.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using Microsoft.Win32;
using Belririo.AML;
using Belririo.Logger;
using Belririo.Win32;
using Belririo.AML.Engine;

namespace Belririo.AML.TrayServiceController
{
	/// <summary>
	/// Tray utility: the context menu owns the NotifyIcon and refreshes service state once a second
	/// from a timer on the UI thread.
	/// </summary>
	public class TrayMenu : ContextMenu
	{
		static bool MainContinue = true;

		private NotifyIcon	notifyIcon1;
		private MenuItem	menuItemOpen;
		private MenuItem	menuItemDocs;
		private MenuItem	menuItemSeparator0;
		private MenuItem	menuItemSeparator1;
		private MenuItem	menuItemSeparator2;
		private MenuItem	menuItemSeparator3;
		private MenuItem	menuItemStart;
		private MenuItem	menuItemStop;
		private MenuItem	menuItemAbout;
		private MenuItem	menuItemInstall;
		private MenuItem	menuItemUninstall;
		private MenuItem	menuItemOnReboot;
		private MenuItem	menuItemOnStartUp;
		private MenuItem	menuItemExit;
		private System.Windows.Forms.Timer m_oTimer = null;

		/// <summary>
		/// GetRuntimeDirectory returns the folder with a trailing separator, so plain concatenation
		/// gives a valid path to the framework installer.
		/// </summary>
		private static string m_strInstallerPath=System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory()+ "InstallUtil.exe";
		/// <summary>
		/// Keyed by resource file name and shared by LoadBitmap and LoadIcon. Reusing the Icon
		/// objects keeps the once-a-second refresh from building a new icon handle on every tick.
		/// </summary>
		private static Hashtable Cache = new Hashtable();

		public TrayMenu()
		{
			InitSystem();
			InitializeComponent();
			// The first refresh runs now, so the icon reflects service state before the menu is
			// first opened. The timer ticks on this thread's message loop, the one thread that
			// touches the icon, the menu items and the bitmap cache.
			Update();
			m_oTimer = new System.Windows.Forms.Timer();
			m_oTimer.Interval = 1000;
			m_oTimer.Tick += new EventHandler(Update);
			m_oTimer.Start();
		}


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The refresh timer is stopped first, so no tick reaches the icon once it is gone.
				if (m_oTimer != null)
				{
					m_oTimer.Dispose();
					m_oTimer = null;
				}
				if (notifyIcon1 != null)
				{
					notifyIcon1.Dispose();
					notifyIcon1 = null;
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof (global::Belririo.AML.TrayServiceController.TrayMenu));
			menuItemOpen = new MenuItem();
			menuItemDocs = new MenuItem();
			menuItemInstall = new MenuItem();
			menuItemOnReboot = new MenuItem();
			menuItemOnStartUp = new MenuItem();
			menuItemStart = new MenuItem();
			menuItemStop = new MenuItem();
			menuItemAbout = new MenuItem();
			menuItemUninstall = new MenuItem();
			menuItemSeparator0 = new MenuItem();
			menuItemSeparator1 = new MenuItem();
			menuItemSeparator2 = new MenuItem();
			menuItemSeparator3 = new MenuItem();
			menuItemExit = new MenuItem();
			notifyIcon1 = new NotifyIcon();
			
			notifyIcon1.ContextMenu = this;
			notifyIcon1.Icon=LoadBitmap("Stop.bmp");
			notifyIcon1.Text = Belririo.Dictionary.DynamicTextManager.GetLCString(this,"TrayToolTip");
			notifyIcon1.DoubleClick += new EventHandler(this.menuItemOpen_Click);

			int nIndex=0;
			this.MenuItems.AddRange(new MenuItem[] {
														   menuItemOpen,
														   menuItemDocs,
														   menuItemSeparator0,
														   menuItemStart,
														   menuItemStop,
														   menuItemSeparator2,
														   menuItemOnStartUp,
														   menuItemOnReboot,
														   menuItemSeparator3,
														   menuItemAbout,
														   menuItemExit});
						
			// menuItemOpen
			menuItemOpen.Index = nIndex++;
			menuItemOpen.Text = Belririo.Dictionary.DynamicTextManager.GetLCString(this,"OpenPage");
			menuItemOpen.Click += new EventHandler(this.menuItemOpen_Click);

			// menuItemDocs
			menuItemDocs.Index = nIndex++;
			menuItemDocs.Text = Belririo.Dictionary.DynamicTextManager.GetLCString(this,"OpenDocs");
			menuItemDocs.Click += new EventHandler(this.menuItemDocs_Click);

			// menuItemSeparator0
			menuItemSeparator0.Index = nIndex++;
			menuItemSeparator0.Enabled = true;
			menuItemSeparator0.Text = "-";

			// menuItemStart
			menuItemStart.Index = nIndex++;
			menuItemStart.Text = Belririo.Dictionary.DynamicTextManager.GetLCString(this,"StartService");
			menuItemStart.Click += new EventHandler(this.menuItemStart_Click);

			// menuItemStop
			menuItemStop.Index = nIndex++;
			menuItemStop.Text = Belririo.Dictionary.DynamicTextManager.GetLCString(this,"StopService");
			menuItemStop.Click += new EventHandler(this.menuItemStop_Click);
			
			// menuItemSeparator2
			menuItemSeparator2.Index = nIndex++;
			menuItemSeparator2.Text = "-";
		
			// menuItemOnStartUp
			menuItemOnStartUp.Index = nIndex++;
			menuItemOnStartUp.Text = Belririo.Dictionary.DynamicTextManager.GetLCString(this,"OpenTrayOnStartUp");
			menuItemOnStartUp.Click += new System.EventHandler(this.menuItemOnStartUp_Click);

			// menuItemOnReboot
			menuItemOnReboot.Index = nIndex++;
			menuItemOnReboot.Text = Belririo.Dictionary.DynamicTextManager.GetLCString(this,"AutomaticallyStartService");
			menuItemOnReboot.Click += new EventHandler(this.menuItemOnReboot_Click);
			
			// menuItemSeparator3
			menuItemSeparator3.Index = nIndex++;
			menuItemSeparator3.Text = "-";
	

			// menuItemAbout
			menuItemAbout.Index = nIndex++;
			menuItemAbout.Text = Belririo.Dictionary.DynamicTextManager.GetLCString(this,"About");
			menuItemAbout.Click += new EventHandler(this.menuItemAbout_Click);

			// menuItemExit
			menuItemExit.Index = nIndex++;
			menuItemExit.Text = Belririo.Dictionary.DynamicTextManager.GetLCString(this,"Exit");
			menuItemExit.Click += new EventHandler(this.menuItemExit_Click);
			
			notifyIcon1.Visible = true;
		}
		#endregion
		/// <summary>
		/// Reads an embedded bitmap whose resource name is the namespace prefix plus the file name.
		/// It turns the bitmap into an icon, and caches the result under the file name. The
		/// no-argument MakeTransparent uses the lower-left pixel's colour as the transparent
		/// colour. A missing resource stores null, and the non-null test then lets the next call
		/// look it up again.
		/// </summary>
		private static Icon LoadBitmap(string iconName)
		{
			if (Cache[iconName]!=null)
				return Cache[iconName] as Icon;
			
			Stream stream=System.Type.GetType("Belririo.AML.TrayServiceController.TrayMenu").Assembly.GetManifestResourceStream("Belririo.AML.TrayServiceController." + iconName);
			Icon ret=null;
			if (stream!=null)
			{
				Bitmap bitMap=new Bitmap(stream);
				bitMap.MakeTransparent();
				ret=Icon.FromHandle(bitMap.GetHicon());
				stream.Close();
			}
			Cache[iconName]=ret;
			return ret;
		}
		/// <summary>
		/// Same lookup and caching as LoadBitmap, but the stream already holds icon data. Because
		/// the cache is shared, a name first loaded by one method is returned as-is to the other.
		/// </summary>
		private static Icon LoadIcon(string iconName)
		{
			if (Cache[iconName]!=null)
				return Cache[iconName] as Icon;

			Stream stream=System.Type.GetType("Belririo.AML.TrayServiceController.TrayMenu").Assembly.GetManifestResourceStream("Belririo.AML.TrayServiceController." + iconName);
			Icon ret=null;
			if (stream!=null)
			{
				ret=new Icon(stream);
				stream.Close();
			}
			Cache[iconName]=ret;
			return ret;
		}
		void InitSystem()
		{			
		}

		[STAThread]
		static void Main()
		{
			try
			{
				try
				{
					// If the log file cannot be set up, Main returns before any tray icon exists,
					// so the process ends with nothing shown.
					Logger.Logger.SetFileLogTo(AppDomain.CurrentDomain.BaseDirectory + "TrayController.log");
				}
				catch
				{
					return;
				}

				// NotifyIcon and the shell calls need a single-threaded apartment, matching the
				// STAThread attribute.
				// Mono refuses any apartment change on a started thread, even to the state it already has.
				if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
					Thread.CurrentThread.ApartmentState = ApartmentState.STA;
	
				TrayMenu	trayMenu = new TrayMenu();
		
				if (MainContinue)
					Application.Run();
		
				// Application.Run returns only after Application.Exit. Disposing here stops the
				// timer and takes the icon out of the tray before the log is closed.
				if (trayMenu != null)
				{
					trayMenu.Dispose(true);
					trayMenu = null;
				}

				Logger.Logger.CloseLogFile();

			}
			catch(Exception exc)
			{
				ApplicationExceptionHandler.ShowReportingDialog(exc);
			}
		}

		/// <summary>
		/// Timer tick signature adapter; runs on the UI thread.
		/// </summary>
		private void Update(object sender, EventArgs e)
		{
			Update();
		}

		private void Update()
		{
			try
			{
				// A ServiceController for a name with no installed service throws when Status is
				// read. The outer catch turns that into the not-installed image.
				ServiceController service = new ServiceController(Engine.AML.ServiceName);
				
				// Only Stopped and Running allow actions. Any pending or paused state is logged
				// and disables start, stop and uninstall. For example, right after a start request
				// the status is StartPending, so all three stay disabled until a later tick sees
				// Running.
				switch (service.Status)
				{
					case ServiceControllerStatus.Stopped : 	notifyIcon1.Icon=LoadBitmap("Stop.bmp");
															menuItemStart.Enabled=true;
															menuItemStop.Enabled=false;
															menuItemUninstall.Enabled=true;
															break;
					case ServiceControllerStatus.Running : 	notifyIcon1.Icon=LoadBitmap("Start.bmp");
															menuItemStart.Enabled=false;
															menuItemStop.Enabled=true;
															menuItemUninstall.Enabled=true;
															break;
					default:								Logger.Logger.LogMessage(LogLevel.ERROR,"Service state: "+service.Status);
															notifyIcon1.Icon=LoadBitmap("Stop.bmp");		
															menuItemUninstall.Enabled=
															menuItemStart.Enabled=
															menuItemStop.Enabled=false;
															break;
				}

				// This is set again on every successful tick, so a failure that disabled the item
				// lasts only until the next refresh.
				menuItemOnReboot.Enabled=true;
				menuItemInstall.Enabled=false;
				
				// checking starting state
				try
				{
					RegistryKey	key=RegistryKeys.GetServiceKey(Engine.AML.ServiceName);
					// Start is a DWORD. Automatic is 2 and Manual is 3, so a value of 2 checks the
					// item while 3 or 4 leaves it unchecked. A missing value makes the cast throw,
					// which disables the item.
					int state=(int)key.GetValue("Start");
					key.Close();
					menuItemOnReboot.Checked=state==unchecked((int)System.ServiceProcess.ServiceStartMode.Automatic);
				}
				catch(Exception exc)
				{
					Logger.Logger.LogMessage(LogLevel.ERROR,"Starting state error: "+exc.Message+exc.StackTrace);
					menuItemOnReboot.Enabled=false;
				}
				
				// checking if started on system boot
				try
				{
					RegistryKey	key=RegistryKeys.GetStartUpKey();
					Object value=key.GetValue("AML Tray Controller");
					key.Close();
					// Only the value's presence is checked; the stored path is not compared with
					// this program's location.
					menuItemOnStartUp.Checked=value!=null;
				}
				catch(Exception exc)
				{
					Logger.Logger.LogMessage(LogLevel.ERROR,"Starting application state error: "+exc.Message+exc.StackTrace);
					menuItemOnStartUp.Enabled=false;
				}
			}
			catch (Exception exc)
			{
				notifyIcon1.Icon=LoadBitmap("NotInstalled.bmp");
				Logger.Logger.LogMessage(LogLevel.ERROR,"Getting of service: "+exc.Message+exc.StackTrace);
				menuItemUninstall.Enabled=menuItemStart.Enabled=menuItemStop.Enabled=menuItemOnReboot.Enabled=false;
				menuItemInstall.Enabled=true;
			}
		}
		private void menuItemOpen_Click(object sender, EventArgs e)
		{
			string oldTrayIconText=notifyIcon1.Text;
			try
			{
				notifyIcon1.Text="AML is busy";
				// The shell opens the .url file beside the executable. The tooltip change lasts
				// only while this synchronous call runs.
				System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "StartPage.url");
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message,"Error...",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			finally
			{
				notifyIcon1.Text=oldTrayIconText;
			}
		}
		private void menuItemDocs_Click(object sender, EventArgs e)
		{
			string oldTrayIconText=notifyIcon1.Text;
			try
			{
				notifyIcon1.Text="AML is busy";
				System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "Documentation.url");
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message,"Error...",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			finally
			{
				notifyIcon1.Text=oldTrayIconText;
			}
		}

		private void menuItemStart_Click(object sender, EventArgs e)
		{
			string oldTrayIconText=notifyIcon1.Text;
			try
			{
				notifyIcon1.Text="AML is busy starting";
				ServiceController controller=new ServiceController(Engine.AML.ServiceName);
				// Start returns without waiting for the service to reach Running, so the Update
				// that follows usually shows the pending state.
				controller.Start();
				Update();
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message,"Error...",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			finally
			{
				notifyIcon1.Text=oldTrayIconText;
			}
		}
		private void menuItemStop_Click(object sender, EventArgs e)
		{
			string oldTrayIconText=notifyIcon1.Text;
			try
			{	
				notifyIcon1.Text="AML is busy shutting down";
				ServiceController controller=new ServiceController(Engine.AML.ServiceName);
				// Stop is requested only from Running. Any failure is ignored, and Update still
				// runs after finally so the menu shows the real state.
				if (controller.Status == ServiceControllerStatus.Running)
				{
					controller.Stop();
				}
			}
			catch
			{
			}
			finally
			{
				notifyIcon1.Text=oldTrayIconText;
			}
			Update();
		}

		private void menuItemInstallUninstall_Click(object sender, EventArgs e)
		{
			string oldTrayIconText=notifyIcon1.Text;
			try
			{
				notifyIcon1.Text="AML is busy";
				// get the required process information for the shell command to install
				System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo(
					m_strInstallerPath,
					(sender.Equals(menuItemInstall) ? "" : "/u ")+"\""+Engine.AML.ServiceInstallerLocation+"\"");

				// required to redirect the standard input and standard output if using the
				// UseShellExecute = false; setting.  This allows you to effectivly capture
				// and display (or ignore) all input and output of the shell command
				ps.RedirectStandardInput =true;
				ps.RedirectStandardOutput=true;
				ps.RedirectStandardError =true;

				// no need to show the commandline window
				ps.CreateNoWindow=true;
				ps.WindowStyle=System.Diagnostics.ProcessWindowStyle.Normal;

				// required to be false to allow I/O redirection
				ps.UseShellExecute=false;

				// start the process, and read the output
				System.Diagnostics.Process sh = System.Diagnostics.Process.Start(ps);
				// ReadToEnd blocks the UI thread, and so the timer, until the installer closes its
				// output. The message then shows that output followed by the command line that was
				// run.
				string strResult = sh.StandardOutput.ReadToEnd();

				// cleanup
				MessageBox.Show(strResult+m_strInstallerPath+" "+(sender.Equals(menuItemInstall) ? "" : "/u ")+"\""+Engine.AML.ServiceInstallerLocation+"\"");
				sh.Close();
				Update();
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message,"Error...",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			finally
			{
				notifyIcon1.Text=oldTrayIconText;
			}
		}
		private void menuItemOnStartUp_Click(object sender, EventArgs e)
		{
			string oldTrayIconText=notifyIcon1.Text;
			try
			{
				notifyIcon1.Text="AML is busy";
				RegistryKey	key=RegistryKeys.GetStartUpKey(true);

				object val=key.GetValue("AML Tray Controller");
				// The value acts as a toggle: if it is absent, the running assembly's path is
				// written; if it is present, the value is deleted. The next tick updates the check
				// mark.
				if (val==null)
					key.SetValue("AML Tray Controller",base.GetType().Assembly.Location); 
				else
					key.DeleteValue("AML Tray Controller"); 
				
				key.Close();
			}
			catch
			{
				menuItemOnStartUp.Enabled=false;
			}
			finally
			{
				notifyIcon1.Text=oldTrayIconText;
			}
		}
		private void menuItemOnReboot_Click(object sender, EventArgs e)
		{
			string oldTrayIconText=notifyIcon1.Text;
			try
			{
				notifyIcon1.Text="AML is busy";
				RegistryKey	key=RegistryKeys.GetServiceKey(Engine.AML.ServiceName,true);

				int state=(int)key.GetValue("Start");
				// Automatic (2) becomes Manual (3), and any other value becomes Automatic. For
				// example, 3 becomes 2 and a disabled 4 also becomes 2. The key must open
				// writable, or the catch disables the item until Update enables it again.
				key.SetValue("Start",state==unchecked((int)ServiceStartMode.Automatic) ? (int)ServiceStartMode.Manual : (int)ServiceStartMode.Automatic);
				
				key.Close();
			}
			catch
			{
				menuItemOnReboot.Enabled=false;
			}
			finally
			{
				notifyIcon1.Text=oldTrayIconText;
			}
		}

		

		private void menuItemAbout_Click(object sender, EventArgs e)
		{
			// Each click opens a new non-modal About window, and earlier ones are not reused.
			new Form1().Show();
		}

		private void menuItemExit_Click(object sender, EventArgs e)
		{
			// This ends the message loop started in Main, which then disposes the menu and closes
			// the log.
			Application.Exit();
		}
	}
}
