/*
 * Registers the program as an out-of-process COM local server under a fixed class id, exposes
 * CCatoServer to COM clients, then keeps the process alive in a message-pumping loop. Main reads
 * the command-line arguments first: a register or unregister switch only changes the registry and
 * exits, and a debug switch sets a shared flag. CreateAppHost builds a single ASP.NET application
 * host on its first call and keeps it in a static field.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Windows.Forms;

namespace Catonet
{
	internal static class CatonetApp
	{
		/// <summary>
		/// Stays null until the first CreateAppHost call; later calls reuse it.
		/// </summary>
		public static DotNETServer m_netServer;

		/// <summary>
		/// Set true only by a /debug or -debug argument.
		/// </summary>
		public static bool m_DebugSwitch = false;
		private const string CATONET_PROGID = "Catonet.CCatoServer";

		/// <summary>
		/// Writes the ProgID key, whose CLSID value is the braced, upper-case GUID, and the CLSID
		/// key, whose LocalServer32 value is this executable's path, so COM can launch it. If any
		/// step throws, it prints the message and returns false, and earlier writes stay in place.
		/// </summary>
		private static bool RegisterServer(System.Guid myguid)
		{
			bool functionReturnValue = false;
			Microsoft.Win32.RegistryKey myRegistry;
			try
			{
				//CLSID is the class id number of the object entry and this was generated
				myRegistry = Registry.ClassesRoot.CreateSubKey(CATONET_PROGID);
				myRegistry = myRegistry.CreateSubKey("CLSID");
				myRegistry.SetValue("", "{" + myguid.ToString().ToUpper() + "}");

				//defines the exe file path for the server
				// CreateSubKey opens CLSID for writing, or creates it where the registry has none
				// yet (Mono's).
				myRegistry = Registry.ClassesRoot.CreateSubKey("CLSID");
				myRegistry = myRegistry.CreateSubKey("{" + myguid.ToString().ToUpper() + "}");
				myRegistry.SetValue("", CATONET_PROGID);
				myRegistry = myRegistry.CreateSubKey("LocalServer32");
				myRegistry.SetValue("", Process.GetCurrentProcess().MainModule.FileName);

				functionReturnValue = true;
			}
			catch (System.Exception excep)
			{
				ProjectData.SetProjectError(excep);
				System.Exception e = excep;
				System.Console.WriteLine("Error while registering the server. [" + e.Message + "]");
				functionReturnValue = false;
				ProjectData.ClearProjectError();
			}
			return functionReturnValue;
		}

		/// <summary>
		/// If the ProgID tree is missing, DeleteSubKeyTree throws, so the CLSID tree is left in
		/// place and false is returned.
		/// </summary>
		private static bool UnregisterServer(System.Guid myguid)
		{
			Microsoft.Win32.RegistryKey myRegistry;
			bool functionReturnValue = false;
			try
			{
				Registry.ClassesRoot.DeleteSubKeyTree(CATONET_PROGID);

				myRegistry = Registry.ClassesRoot.OpenSubKey("CLSID", true);
				myRegistry.DeleteSubKeyTree("{" + myguid.ToString().ToUpper() + "}");

				functionReturnValue = true;

			}
			catch (System.Exception excep)
			{
				ProjectData.SetProjectError(excep);
				System.Exception e = excep;
				System.Console.WriteLine("Error while unregistering the server. [" + e.Message + "]");
				functionReturnValue = false;
				ProjectData.ClearProjectError();
			}
			return functionReturnValue;
		}

		[System.STAThread]
		public static void Main()
		{
			var myguid = new System.Guid("{0B24AB37-F17E-40f2-BE17-83F057D1391C}");

			foreach (string commandArg in System.Environment.GetCommandLineArgs())
			{
				// Lower-casing and quote stripping let "/RegServer" in quotes match /regserver.
				string arg = commandArg.ToLower();
				if (Strings.Left(arg, 1) == "\"")
				{
					arg = Strings.Mid(arg, 2);
				}
				if (Strings.Right(arg, 1) == "\"")
				{
					arg = Strings.Left(arg, arg.Length - 1);
				}
				if (arg == "/regserver" || arg == "-regserver" || arg == "/registerserver" || arg == "-registerserver")
				{
					RegisterServer(myguid);
					ProjectData.EndApp();
					return;
				}
				else if (arg == "/unregserver" || arg == "-unregserver" || arg == "/unregisterserver" || arg == "-unregisterserver")
				{
					UnregisterServer(myguid);
					ProjectData.EndApp();
					return;
				}
				else if (arg == "/debug" || arg == "-debug")
				{
					m_DebugSwitch = true;
				}
			}

			// With no register or unregister switch, every start registers again and ignores a
			// failure.
			RegisterServer(myguid);

			var comObjectsRegister = new System.Runtime.InteropServices.RegistrationServices();
			comObjectsRegister.RegisterTypeForComClients(typeof(CCatoServer), ref myguid);

			while (true)
			{
				//will prevent processor from using high utilization but can still respond rapidly
				Application.DoEvents();

				// DoEvents runs about every 55 ms, and nothing breaks out of this loop.
				Thread.Sleep(55);
			}

		}

		public static void CreateAppHost(object svr)
		{
			if (m_netServer == null)
			{
				// DefaultDirectory is read by name at run time, so svr can be any object with that
				// property. It becomes the physical path for virtual root "/", and later calls
				// ignore svr.
				m_netServer = (DotNETServer) ApplicationHost.CreateApplicationHost(typeof(DotNETServer), "/", Conversions.ToString(NewLateBinding.LateGet(svr, null, "DefaultDirectory", new object[0], null, null, null)));
			}

		}

	}

}
