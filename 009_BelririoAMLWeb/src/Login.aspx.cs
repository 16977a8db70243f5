/*
 * Authenticates a member by email and password through the remote engine, then issues a forms
 * authentication ticket and redirects to the requested page. An "EmailForLogin" cookie fills in
 * the email box on later visits. On a local request while the engine's LastAccess is still
 * DateTime.MinValue, the admin is signed in at once and LastAccess is set, so later requests go
 * through the normal form.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Belririo.AML.Web
{
	public class Login : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox Email;
		protected System.Web.UI.WebControls.TextBox Password;
		protected System.Web.UI.WebControls.Button LogIn;
		protected System.Web.UI.WebControls.Label Result;
		protected System.Web.UI.WebControls.CheckBox RememberEmail;
		protected System.Web.UI.WebControls.CheckBox RememberLoginInfo;
		protected System.Web.UI.WebControls.RequiredFieldValidator EmailRequiredValidator;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(Request.IsLocal && Engine.RemoteController.Remote.AML.LastAccess.Equals(DateTime.MinValue))
			{
				LoggAdmin();
			}

			if(!Page.IsPostBack && Request.Cookies["EmailForLogin"] != null)
			{
				Email.Text = Request.Cookies["EmailForLogin"].Value;
				RememberEmail.Checked = true;
			}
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
			this.Load += new System.EventHandler(this.Page_Load);
			this.LogIn.Click += new System.EventHandler(this.LogIn_Click);
		}
		#endregion

		private void LogIn_Click(object sender, System.EventArgs e)
		{
			if(Engine.RemoteController.Remote.CheckMemberPassword(Email.Text, Password.Text))
			{
				HttpCookie cookie = new HttpCookie("EmailForLogin", Email.Text);

				// The long expiry keeps the email for filling in the box later. The else branch
				// expires the cookie now, so the browser drops any stored email.
				if(RememberEmail.Checked)
				{
					cookie.Expires = System.DateTime.Now.AddYears(50);
				}
				else
				{
					cookie.Expires = System.DateTime.Now;
				}

				Response.Cookies.Add(cookie);

				// The second argument makes the authentication cookie persistent when "remember
				// login" is checked.
				FormsAuthentication.RedirectFromLoginPage(Email.Text, RememberLoginInfo.Checked);
			}
			else
			{
				// The failure label shows only when an email was entered.
				Result.Visible = !Tools.IsEmpty(Email.Text);
				DataBind();
			}
		}

		private void LoggAdmin()
		{
			HttpCookie cookie = new HttpCookie("EmailForLogin", Engine.RemoteController.Remote.AML.Admin.MainEmailAddress);
			cookie.Expires = System.DateTime.Now.AddYears(50);
			Response.Cookies.Add(cookie);
			// Setting LastAccess ends the first-access condition that Page_Load checks.
			Engine.RemoteController.Remote.AML.LastAccess = System.DateTime.Now;
			FormsAuthentication.RedirectFromLoginPage(Engine.RemoteController.Remote.AML.Admin.MainEmailAddress, false);
		}
	}
}
