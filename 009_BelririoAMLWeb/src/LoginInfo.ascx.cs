using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Belririo.AML.Web
{
	public class LoginInfo : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.LinkButton LinkButton1;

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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Shows the full name, or the main email when the name is empty, followed by the identity
		/// name in parentheses. It shows "Anonymous" when no member is resolved.
		/// </summary>
		protected string DisplayName
		{
			get
			{
				Engine.Member member = Global.AuthenticatedUser(this.Context);

				string levelInfo="";
				if(!Tools.IsEmpty(this.Context.User.Identity.Name))
					levelInfo = "(" + this.Context.User.Identity.Name + ")";

				if(member == null)
					return "Anonymous" + levelInfo;
				else
					return (Tools.IsEmpty(member.FullName) ? member.MainEmailAddress : member.FullName) + levelInfo;
			}
		}

		protected void OnLogoutClicked(object sender, System.EventArgs e)
		{
			FormsAuthentication.SignOut();
			// Context.User keeps the old identity for the rest of this request, so the name is
			// still available after SignOut.
			Session.Remove(this.Context.User.Identity.Name);
			// ReturnUrl brings the user back to this page after signing in again.
			Response.Redirect("/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.Path), true);
		}
	}
}
