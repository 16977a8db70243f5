/*
 * Shows mailing lists in a custom-paged grid, fetching only the rows of the current page from the
 * engine. The admin sees all lists unless the query has op=yes, and everyone else sees the public
 * lists. That choice is made on the first request and kept in ViewState for postbacks. Row
 * commands either open ListInfo.aspx or subscribe the current user to the list.
 */
namespace Belririo.AML.Web
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Belririo;
	using Belririo.AML;
	using AML.Engine;

	public class Lists : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help5b;
		protected System.Web.UI.WebControls.DataGrid NestedGrid;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder1;
		protected System.Web.UI.WebControls.DataGrid ListsGrid;

		protected Header Header1;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help1;
		protected System.Web.UI.WebControls.PlaceHolder CreateNewList;
		/// <summary>
		/// Zero-based offset of the first row to fetch. It is not persisted, so it is recomputed
		/// from the page index whenever the page changes.
		/// </summary>
		private int m_nIndex = 0;
		private bool m_bPulicLists;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Requires a logged-in member, because the result of AuthenticatedUser is dereferenced
			// directly.
			bool bIsAdmin = (Global.AuthenticatedUser(Context).ID == RemoteController.Remote.AML.Admin.ID);
			if(bIsAdmin)
				CreateNewList.Visible = true;
			if(!IsPostBack)
			{
				if(bIsAdmin && Request["op"] != "yes")
				{
					this.m_bPulicLists = false;
					// VirtualItemCount gives the grid the total number of rows, so the pager can
					// be drawn while only one page is bound.
					this.ListsGrid.VirtualItemCount = RemoteController.Remote.CountLists();	
				}
				else
				{
					this.m_bPulicLists = true;
					this.ListsGrid.VirtualItemCount = RemoteController.Remote.CountPublicLists();
				}
				this.m_nIndex = 0;                               
				// Stored so that postbacks keep the same all-lists or public-lists mode without
				// recounting.
				ViewState["PublicLists"] = this.m_bPulicLists;
				this.BuildDataSource();
			}
			else if(ViewState["PublicLists"] != null)
				this.m_bPulicLists = (bool)ViewState["PublicLists"];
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

		protected void ListsGrid_PageIndexChanged(Object source, DataGridPageChangedEventArgs e)
		{
			// Page 2 with a page size of 10 gives an offset of 20.
			m_nIndex = e.NewPageIndex * this.ListsGrid.PageSize;
			this.ListsGrid.CurrentPageIndex = e.NewPageIndex;
			this.BuildDataSource();
		}

		private void BuildDataSource()
		{
			// Only PageSize rows starting at m_nIndex are fetched, from the public or the full
			// list set depending on the mode.
			this.ListsGrid.DataSource = (this.m_bPulicLists ? RemoteController.Remote.GetPublicLists(this.m_nIndex, this.ListsGrid.PageSize) : RemoteController.Remote.GetLists(this.m_nIndex, this.ListsGrid.PageSize));
			this.ListsGrid.DataBind();
		}
		/// <summary>
		/// Prefers the bound "ID" column and otherwise falls back to the last bound "Email" column;
		/// it throws if neither is present.
		/// </summary>
		private int FindIDColumn()
		{
			int nEmailColumn = -1; // check for email if id is not found.

			for(int i = 0; i < this.ListsGrid.Columns.Count; i++)
			{
				if(this.ListsGrid.Columns[i] is BoundColumn)
				{
					if((this.ListsGrid.Columns[i] as BoundColumn).DataField == "ID")
						return i;
					else if((this.ListsGrid.Columns[i] as BoundColumn).DataField == "Email")
						nEmailColumn = i;				 
				}
			}

			if(nEmailColumn < 0)
				throw new Exception("The Grid with Lists has no ID or Email column. Add one of those columns.");
            
			return nEmailColumn;
		}

		/// <summary>
		/// Always returns false.
		/// </summary>
		protected bool GetShowDetailsVisibility()
		{
			return false;
		}
		protected void OnItemCommand(object sender, DataGridCommandEventArgs e)
		{
			// Command names are compared case-insensitively, and both "info" and "displaylist"
			// open ListInfo.aspx with the URL-encoded key cell.
			if(e.CommandName.ToLower().Equals("info") || e.CommandName.ToLower().Equals("displaylist"))
			{
				Response.Redirect("ListInfo.aspx?ID=" + HttpUtility.UrlEncode(e.Item.Cells[this.FindIDColumn()].Text), true);
			}
			else if(e.CommandName.ToLower().Equals("subscribe"))
			{
				Member CurrentUser = Global.AuthenticatedUser(Context);
				// The key cell text is parsed as an integer list ID, and the grid is not rebound
				// afterwards.
				CurrentUser.SubscribeToListWithRules(int.Parse(e.Item.Cells[this.FindIDColumn()].Text));
			}
		}

		/// <summary>
		/// Binds the full result of GetLists() at the new page index, rather than fetching a single
		/// page.
		/// </summary>
		private void OnPageIndexChanged(Object Sender, DataGridPageChangedEventArgs e)
		{
			this.ListsGrid.CurrentPageIndex = e.NewPageIndex;
			this.ListsGrid.DataSource = RemoteController.Remote.GetLists();
			this.ListsGrid.DataBind();
		}
	}
}
