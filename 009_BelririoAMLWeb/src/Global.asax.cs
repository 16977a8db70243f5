/*
 * Sets up the remote engine connection when the application starts and maps each authenticated
 * request to its engine Member. AuthenticatedUser is the shared lookup that the pages and the
 * header call to learn who is logged in and whether that user is the admin. It caches the member
 * ID in session state, keyed by the login name. On the first call in a session it finds the member
 * by e-mail; later calls look the member up by that cached ID.
 */
namespace Belririo.AML.Web
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.Security;
	using System.IO;

	using Belririo;
	using Belririo.AML;
	using AML.Engine;

	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Global()
		{
			InitializeComponent();
		}	

		protected void Application_Start(Object sender, EventArgs e)
		{
			// The physical application path is passed to RemoteController.Init here, so
			// RemoteController.Remote is ready before any page uses it.
			RemoteController.Init(Context.Request.PhysicalApplicationPath);
		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{
			
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{			
		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}
			
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Returns null for anonymous requests, and returns the matching Member for authenticated
		/// ones.
		/// </summary>
		internal static Member AuthenticatedUser(HttpContext Context)
		{
			if(Context.User.Identity.IsAuthenticated)
			{
				
				Member rUser = null;
				
				// The identity name doubles as the session key and as the e-mail used for the
				// first lookup.
				if(Context.Session[Context.User.Identity.Name] == null)
				{
					rUser = RemoteController.Remote.FindMemberByEmail(Context.User.Identity.Name);
				}
				else
				{
					rUser = RemoteController.Remote.GetMember((int)Context.Session[Context.User.Identity.Name]);					
				}

				// If no member matches, the user is signed out and sent to the login page with the
				// current path as ReturnUrl. Redirect with true ends the response, so the return
				// below is not reached on this path.
				if(rUser == null)
				{
					System.Web.Security.FormsAuthentication.SignOut();
					Context.Session.Remove("UID");
					Context.Response.Redirect("/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Context.Request.Path), true);
				}
				else
				{
					// Session.Add overwrites any existing value, so the cached ID is refreshed on
					// every successful lookup.
					Context.Session.Add(Context.User.Identity.Name, rUser.ID);
				}
				return rUser;
			}

			return null;			
		}
	}
}
