/*
 * Lets a member, or the admin acting for one, merge another account into theirs by entering that
 * account's email and password. Page_Load resolves the target member from the ID or email in the
 * request, or else the signed-in user, rejects callers who are neither that member nor the admin,
 * and shows the member's address. Save_Click resolves the member again and passes the entered
 * credentials to MergeWith, then shows DoneOk or DoneErr.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belririo;
using Belririo.AML.Engine;
using Belririo.Web.UI;
using Belririo.Web.UI.WebControls;
using ListItem=System.Web.UI.WebControls.ListItem;
using DataGrid=System.Web.UI.WebControls.DataGrid;
using Label=System.Web.UI.WebControls.Label;

namespace Belririo.AML.Web
{
	public class MergeMember : System.Web.UI.Page
	{
		protected TextBox Mail;
		protected TextBox Password;
		protected Button Save;
		protected ConditionalPlaceHolder Help99;
		protected Label email1;
		protected Label email2;
		protected Header Header1;
		protected ConditionalPlaceHolder Conditionalplaceholder1;
		protected ConditionalPlaceHolder Conditionalplaceholder2;
		protected PlaceHolder Brown;

		protected ConditionalPlaceHolder Help8;
		protected PlaceHolder DoneOk;
		protected ConditionalPlaceHolder Help9;
		protected PlaceHolder DoneErr;
		protected PlaceHolder Red;
		
		/// <summary>
		/// Full name of the target member, set on every load.
		/// </summary>
		protected string MN;
		#region MPM
		private void Page_Load(object sender, System.EventArgs e)
		{
			Brown.Visible = false;
			Red.Visible = false;

			string strMail = Request["email"];
			string strID=Request["ID"];
			// An empty ID counts as absent, so it never reaches int.Parse.
			if( strID == "")strID = null;

			if (strMail == null & strID == null)
			{
				strMail = Global.AuthenticatedUser(this.Context).MainEmailAddress;
				this.Red.Visible = true;
			}
			else
				this.Brown.Visible = true;

			Member member;

			if (strID != null)
			{
				member = RemoteController.Remote.GetMember(int.Parse(strID));
				if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
			}
			else if (strMail != null)
			{
				member = RemoteController.Remote.FindMemberByEmail(strMail);
				if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
			}
			else
			{
				strMail = Global.AuthenticatedUser(this.Context).MainEmailAddress;
				member = RemoteController.Remote.FindMemberByEmail(strMail);
				if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
			}
			// Only the member themself or the admin may continue; anyone else is redirected and
			// the request ends.
			if (member.Equals(Global.AuthenticatedUser(this.Context)) == false && Global.AuthenticatedUser(this.Context).Equals(RemoteController.Remote.AML.Admin) == false)
				Response.Redirect("AuthorizationFailed.aspx", true);

			MN = member.FullName;

			// The addresses are written only on the first load; postbacks leave the labels as they
			// are.
			if( !IsPostBack)
			{
				this.email1.Text = member.MainEmailAddress;
				this.email2.Text = member.MainEmailAddress;
			}
		}
		#endregion
		#region MFW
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			this.Save.Click +=new EventHandler(this.Save_Click);
			this.Conditionalplaceholder1.BindedCheckbox = this.Conditionalplaceholder2.BindedCheckbox =
			this.Help99.BindedCheckbox = this.Help8.BindedCheckbox = this.Help9.BindedCheckbox = Header1.HelpBox;
		}
		#endregion
		/// <summary>
		/// Runs after Page_Load on the same postback, so the rights check there has already run
		/// before the member is resolved again here.
		/// </summary>
		private void Save_Click(object sender, System.EventArgs e)
		{
			try
			{
				string strMail = Request["email"];
				string strID=Request["ID"];
				if( strID == "")strID = null;

				if (strMail == null & strID == null)
				{
					strMail = Global.AuthenticatedUser(this.Context).MainEmailAddress;
				}

				Member member;

				if (strID != null)
				{
					member = RemoteController.Remote.GetMember(int.Parse(strID));
					if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
				}
				else if (strMail != null)
				{
					member = RemoteController.Remote.FindMemberByEmail(strMail);
					if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
				}
				else
				{
					strMail = Global.AuthenticatedUser(this.Context).MainEmailAddress;
					member = RemoteController.Remote.FindMemberByEmail(strMail);
					if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
				}

				// Any exception from the lookup or MergeWith lands in the catch, which shows
				// DoneErr instead of DoneOk.
				member.MergeWith(Mail.Text, Password.Text);
					
				// The boxes are cleared only after MergeWith returns without an exception.
				Mail.Text = "";
				Password.Text = "";

				DoneOk.Visible = true;
				DoneErr.Visible = false;
			}
			catch
			{
				DoneErr.Visible = true;
				DoneOk.Visible = false;
			}
		}
		#endregion
	}
}
