using System;
using System.Windows.Forms;
using Belririo.Logger;

namespace Belririo.AML.TrayServiceController
{
	/// <summary>
	/// Last-resort handler for TrayMenu.Main: logs the exception and shows it to the user.
	/// </summary>
	public class ApplicationExceptionHandler
	{
		public static void ShowReportingDialog(Exception exc)
		{
			Logger.Logger.LogMessage(LogLevel.ERROR, "Unhandled exception: " + exc.Message + exc.StackTrace);
			MessageBox.Show(exc.ToString(), "Error...", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
