namespace Belririo.AML.Web
{
	using System;
	using System.Web;
	using System.Web.UI.HtmlControls;
    
	using Belririo;
	using AML.Engine;

	public class DeleteList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label ListName;		
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help1;
		protected Header Header1;
		protected string Ln;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// ID must be present and parse as an int, or this throws.
			List list = RemoteController.Remote.GetList(int.Parse(Request["ID"]));
			this.ListName.Text = list.Name;			
			this.Ln = list.Name;			
			this.Header1.ListName = list.Email;
			// The list is deleted only when Delete=true is passed and the signed-in member is the
			// server admin. Everyone else is sent to AuthorizationFailed.aspx.
			if(Request["Delete"] == "true")
			{
				if(Global.AuthenticatedUser(Context).ID == RemoteController.Remote.AML.Admin.ID)
				{					
					list.Delete();
					// Redirect ends the request after the delete, so nothing on this page renders
					// for a deleted list.
					Response.Redirect("Lists.aspx");
				}
				else
					Response.Redirect("AuthorizationFailed.aspx");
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
	}
}
