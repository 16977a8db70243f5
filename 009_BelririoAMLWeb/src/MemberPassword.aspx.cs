/*
 * Changes a member's password. The target member comes from the ID query value, else from the
 * email value, else it is the signed-in member. A missing member redirects to
 * AuthorizationFailed.aspx, and so does a target other than the caller unless the caller is the
 * admin. Page_Load runs this check on every request before Save_Click runs, and Save_Click
 * resolves the member again the same way. The admin sets a new password directly, while other
 * members must give the old one.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belririo.AML.Engine;

namespace Belririo.AML.Web
{
	public class MemberPassword : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox OldPasswd;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help1;
		protected System.Web.UI.WebControls.TextBox NewPasswd;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder1;
		protected System.Web.UI.WebControls.TextBox NewPasswd2;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder2;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder4;
		protected System.Web.UI.WebControls.PlaceHolder ChangeOK;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder3;
		protected System.Web.UI.WebControls.Button Save;
		protected System.Web.UI.WebControls.PlaceHolder ChangeErr;
		protected System.Web.UI.WebControls.PlaceHolder ChangeNotSame;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder5;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help99;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Red;
		protected Header Header1;
		/// <summary>
		/// Target member's full name, set in Page_Load.
		/// </summary>
		protected string MN;
		
		private void Page_Load(object sender, System.EventArgs e)
		{ 
			Engine.Member m;		
			string email = Request["email"];
			string ID = Request["ID"];
			
			// All result placeholders start hidden on every request; Save_Click shows one of them.
			ChangeOK.Visible = false;
			ChangeErr.Visible = false;
			ChangeNotSame.Visible = false;
			
			if (ID!=null && ID!="")
			{
				// int.Parse throws on a non-numeric ID, so such a request ends in an exception
				// rather than a redirect.
				m = RemoteController.Remote.GetMember( int.Parse(ID) ); 
				if (m == null)
				{
					// A redirect with true ends the response here, so the code below never sees a
					// null member.
					Response.Redirect("AuthorizationFailed.aspx",true);
				} 
			}
			else if (email!=null)
			{
				m = RemoteController.Remote.FindMemberByEmail( email );
				if (m == null)
				{
					Response.Redirect("AuthorizationFailed.aspx",true);
				} 
			} 
			else
			{
				email = Global.AuthenticatedUser( this.Context ).MainEmailAddress;
				m = RemoteController.Remote.FindMemberByEmail( email );
				if (m == null)
				{
					Response.Redirect("AuthorizationFailed.aspx",true);
				} 
			}

			// Only the member themselves or the admin may go on; anyone else is redirected.
			if (m.Equals(Global.AuthenticatedUser(this.Context)) == false && Global.AuthenticatedUser(this.Context).Equals(RemoteController.Remote.AML.Admin) == false)
				Response.Redirect("AuthorizationFailed.aspx",true);

			MN =  m.FullName;
			Header1.MemberEmail = m.MainEmailAddress;
			Header1.MemberName = m.FullName;	
		}

		protected void Save_Click(object sender, System.EventArgs e)
		{
			ChangeOK.Visible = false;
			ChangeNotSame.Visible = false;
			ChangeErr.Visible = false;
			
			if (! IsPostBack)
				return;

			Engine.Member m;
			string email = Request["email"];
			string ID = Request["ID"];
			
			if (ID!=null && ID!="")
			{
				m = RemoteController.Remote.GetMember( int.Parse(ID) ); 
				if (m == null)
				{
					Response.Redirect("AuthorizationFailed.aspx",true);
				} 
			}
			else if (email!=null)
			{
				m = RemoteController.Remote.FindMemberByEmail( email );
				if (m == null)
				{
					Response.Redirect("AuthorizationFailed.aspx",true);
				} 
			} 
			else
			{
				email = Global.AuthenticatedUser( this.Context ).MainEmailAddress;
				m = RemoteController.Remote.FindMemberByEmail( email );
				if (m == null)
				{
					Response.Redirect("AuthorizationFailed.aspx",true);
				} 
			}

			// Both new entries must match before any password change is tried.
			if (NewPasswd.Text!=NewPasswd2.Text)
			{
				ChangeNotSame.Visible=true;
				return;
			}

			try
			{
				// The admin is matched by ID, so the admin skips the old-password check even on
				// their own account.
				if (RemoteController.Remote.AML.Admin.ID == Global.AuthenticatedUser( this.Context ).ID)
					m.SetPassword(NewPasswd.Text);
				else
					m.SetPassword(OldPasswd.Text, NewPasswd.Text);
				
				ChangeOK.Visible = true;
			}
			catch
			{
				ChangeErr.Visible = true;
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
			this.Save.Click += new System.EventHandler(this.Save_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			Help1.BindedCheckbox = Help99.BindedCheckbox = Conditionalplaceholder1.BindedCheckbox = Conditionalplaceholder2.BindedCheckbox = Conditionalplaceholder3.BindedCheckbox = Conditionalplaceholder4.BindedCheckbox = Conditionalplaceholder5.BindedCheckbox = Header1.HelpBox;
		}
		#endregion

	}
}
