/*
 * Sends a web message from the signed-in member to mailing lists named by comma-separated
 * addresses in MailTo. Each address is trimmed and looked up as a list, and addresses with no
 * matching list are dropped without notice. The lists found go to the engine's ProcessWebMessage,
 * and the form is cleared only when that call returns.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belririo.AML.Engine;

namespace Belririo.AML.Web
{
	public class Mailer : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox MailTo;
		protected System.Web.UI.WebControls.TextBox Textbox1;
		protected System.Web.UI.WebControls.Button Save;
		protected System.Web.UI.WebControls.TextBox Subject;
		protected Header Header1;
		protected System.Web.UI.WebControls.TextBox Text;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help9;
		protected System.Web.UI.WebControls.PlaceHolder DoneErr;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help99;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Save.Click += new System.EventHandler(this.Save_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Save_Click(object sender, System.EventArgs e)
		{
			// An empty MailTo shows the DoneErr placeholder and sends nothing.
			if(MailTo.Text=="")
			{
				DoneErr.Visible=true; 
				return;
			}
			else 
			{
				DoneErr.Visible=false;
			}


			string emails = MailTo.Text;

			string[] parts = emails.Split(',');

			ArrayList lists = new ArrayList();

			foreach(string mail in parts)
			{
				List aList =  RemoteController.Remote.FindListByEmail(mail.Trim());
				if(aList!=null) lists.Add(aList);
			}
			
			// Copies the untyped ArrayList into the List[] that the message tuple takes. If no
			// address matched, the array is empty and the message is still passed on.
			List[] tos = new List[lists.Count];
			int i = 0;
			foreach(List one in lists)
			{
				tos[i] = one;
				i++;
			}
			
			Member me = Global.AuthenticatedUser(this.Context);
		
			try 
			{
				RemoteController.Remote.AML.ProcessWebMessage(new IncomingWebMessageTuple(me, tos, Subject.Text, Text.Text ));
				Subject.Text="";
				Text.Text="";
				MailTo.Text="";
			}
			catch(Exception ex)
			{
				// Failures only reach the trace log, and the fields keep their text so the user
				// can try again.
				Trace.Warn("Mailer", "Error processing message", ex);
			}
		}
	}
}
