using System.Windows.Forms;

namespace LorroLix
{
	/// <summary>
	/// The window that keeps the web server process running: Main runs it with
	/// Application.Run and stops the servers when it closes.
	/// </summary>
	internal class Form2 : Form
	{
		public Form2()
		{
			Text = "LorroLix";
		}
	}
}
