/*
 * Shows the details of the list whose ID is in the query string, exposing them as protected
 * strings for the page markup. A missing list redirects to AuthorizationFailed.aspx.
 */
namespace Belririo.AML.Web
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Belririo;
	using AML.Engine;

	public class ListInfo : System.Web.UI.Page
	{
		protected Header Header1;

		protected string ListEmail, ListName, ListShortDescription, ListLongDescription, ListSupervisor;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help1;
		protected string ListCharset;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// int.Parse throws when "id" is absent or not a number.
			int nID = int.Parse(Request["id"]);
			List list = RemoteController.Remote.GetList(nID);
			if(list == null)
				Response.Redirect("AuthorizationFailed.aspx", true);
			// The header's list name is set on every request, postbacks included, while the fields
			// below are filled only on the first request.
			this.Header1.ListName = list.Email;
			if(!IsPostBack)
			{				
				this.ListEmail = list.Email;
				this.ListName = list.Name;
				this.ListShortDescription = list.ShortDescription;
				this.ListLongDescription = list.LongDescription;
				// A list without a supervisor shows an empty string.
				if(list.Supervisor != null)
					this.ListSupervisor = list.Supervisor.MainEmailAddress;
				else
					this.ListSupervisor = "";
				// WebName is the charset's web label, e.g. "utf-8" for UTF-8.
				this.ListCharset = list.DefaultCharset.WebName;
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
			this.Help1.BindedCheckbox = this.Header1.HelpBox;
		}
		#endregion

		private void Help_CheckedChanged(object sender, System.EventArgs e)
		{

		}
	}
}
