/*
 * Renders the shared navigation header, which holds a help checkbox, a display name, a logout
 * button and submenus. On the first request it shows the submenus that match the current page's
 * file name and the user's role. Pages set ListName or the member fields, and bind their help
 * placeholders to HelpBox. Admin status is the authenticated member's ID compared with the engine
 * admin's ID.
 */
namespace Belririo.AML.Web
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using System.IO;

	using Belririo;
	using Belririo.AML;
	using Belririo.AML.Engine; 

	public class Header : System.Web.UI.UserControl
	{
		
		protected string fListName, fMemberName, fMemberEmail;

		protected System.Web.UI.WebControls.PlaceHolder ListsSubMenu;
		protected System.Web.UI.WebControls.PlaceHolder MembersSubMenu;
		protected System.Web.UI.WebControls.PlaceHolder Members;
		protected System.Web.UI.WebControls.PlaceHolder ServerSubMenu;
		protected System.Web.UI.WebControls.PlaceHolder Submenu;
		protected PlaceHolder ListSupervisor;
		protected PlaceHolder EditingDefaultMember;
		protected PlaceHolder EditingDefaultList;
		protected LinkButton LinkButton1;
		protected PlaceHolder DeleteList;
		protected PlaceHolder Server;
		protected CheckBox Help;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!this.IsPostBack)
			{
				// AuthenticatedUser returns null for anonymous users, so reading ShowHelpInEditing
				// throws here, and the catch disables the checkbox.
				try
				{
					this.Help.Checked = Global.AuthenticatedUser(Context).ShowHelpInEditing;
					this.Help.Enabled = true;
				}
				catch
				{
					// This can be access before the authentication module is activated.
					this.Help.Enabled = false; // No user found to save preference
				}

				this.ListsSubMenu.Visible = false;
				this.MembersSubMenu.Visible = false;
				this.ServerSubMenu.Visible = false;
				// The submenu is visible only when a member is logged in.
				this.Submenu.Visible = (Global.AuthenticatedUser(Context) != null);
				// The && short-circuits on Submenu.Visible, so the member is not dereferenced when
				// nobody is logged in.
				bool bIsAdmin = (this.Submenu.Visible && (RemoteController.Remote.AML.Admin.ID == Global.AuthenticatedUser(Context).ID));
				this.Members.Visible = bIsAdmin;
				this.Server.Visible = bIsAdmin;
				string sFileName = "";
				// The file name is lowercased, so "/ListInfo.aspx" becomes "listinfo.aspx" and the
				// comparisons below ignore case.
				sFileName = Path.GetFileName(this.Context.Request.PhysicalPath).ToLower();
				if(sFileName != "login.aspx")
				{	
					if(sFileName == "listinfo.aspx" || 
						sFileName == "listmembers.aspx" ||
						sFileName == "listsettings.aspx" ||
						sFileName == "listsubscriptionsettings.aspx" ||
						sFileName ==  "newlist.aspx" ||
						sFileName == "listinfo.aspx" ||
						sFileName == "newmember.aspx" ||
						sFileName == "deletelist.aspx")
					{
						this.ListsSubMenu.Visible = true;
						if(Request["ID"] != null)
						{
							// The supervisor entry is shown to the admin, or to the member who
							// supervises the list given by ID. int.Parse throws if ID is not
							// numeric.
							this.ListSupervisor.Visible = bIsAdmin || (RemoteController.Remote.GetList(int.Parse(Request["ID"])) != null &&
								RemoteController.Remote.GetList(int.Parse(Request["ID"])).Supervisor != null &&
								RemoteController.Remote.GetList(int.Parse(Request["ID"])).Supervisor.Equals(Global.AuthenticatedUser(Context)));
							// An ID of "0" hides the default-list entry, and any other ID shows
							// it.
							this.EditingDefaultList.Visible = (Request["ID"] != null && Request["ID"] != "0");
						}
					}
					else if(bIsAdmin && (sFileName == "membersettings.aspx" || 
						(sFileName == "usersubs.aspx" || 
						(sFileName == "memberpassword.aspx" && Request["ID"] != null && Request["ID"] != ""))))
					{							
						if(Request["ID"] != null || Request["email"] != null)
						{
							this.MembersSubMenu.Visible = true;
							this.EditingDefaultMember.Visible = (Request["ID"] != null && Request["ID"] != "0");
						}
					}
					else if(sFileName == "serversettings.aspx" || sFileName == "serverinfo.aspx" || sFileName == "publiclists.aspx")
						this.ServerSubMenu.Visible = true;
				}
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			try
			{
				this.Help.Checked = Global.AuthenticatedUser(Context).ShowHelpInEditing;
				this.Help.Enabled = true;
			}
			catch
			{
				this.Help.Enabled = false; // No user found to save preference
			}
		}
		#endregion

		/// <summary>
		/// Pages assign this checkbox to their ConditionalPlaceHolder.BindedCheckbox in
		/// InitializeComponent, so toggling it shows or hides their help.
		/// </summary>
		public CheckBox HelpBox
		{
			get{return Help;}
		}

		public string ListName
		{
			get{return fListName;}
			
			set{fListName = value;}
		}

		public string MemberName
		{
			get{return fMemberName;}
			
			set{fMemberName = value;}
		}

		public string MemberEmail
		{
			get{return fMemberEmail;}
			
			set{fMemberEmail = value;}
		}

		/// <summary>
		/// Stores the checkbox state as the logged-in member's ShowHelpInEditing preference.
		/// </summary>
		protected void OnCheckedChanged(System.Object sender, System.EventArgs e)
		{		
			Global.AuthenticatedUser(Context).ShowHelpInEditing = Help.Checked;
		}
	
		/// <summary>
		/// Gives the HTML-encoded full name, or the main e-mail if the full name is empty, followed
		/// by the encoded login name in entity brackets. For example, a member with no full name
		/// and login x@y gives "x@y &amp;lt;x@y&amp;gt;".
		/// </summary>
		protected string DisplayName
		{
			get
			{
				Member rUser = Global.AuthenticatedUser(Context);
				string sUser = "";
				if(!Tools.IsEmpty(Context.User.Identity.Name))
					sUser = " &lt;" + HttpUtility.HtmlEncode(Context.User.Identity.Name) + "&gt;";
				if(rUser == null)
					return "Anonymous" + sUser;
				else
					return HttpUtility.HtmlEncode(Tools.IsEmpty(rUser.FullName) ? rUser.MainEmailAddress : rUser.FullName) + sUser;
			}
		}
		protected void OnLogoutClicked(Object sender, EventArgs e)
		{
			System.Web.Security.FormsAuthentication.SignOut();
			// The session entry keyed by the login name is removed, which is the same key
			// Global.AuthenticatedUser caches under, so the next login repeats the e-mail lookup.
			Session.Remove(Context.User.Identity.Name);
			Response.Redirect("/Login.aspx?ReturnUrl=UserSubs.aspx", true);
		}
	}
}
