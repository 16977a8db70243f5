/*
 * Shows members in a DataGrid with custom paging. On first load the grid's virtual item count
 * comes from the remote engine's member count. Each page is fetched as a slice that starts at
 * m_nIndex and is PageSize rows long. A page change recomputes that offset, sets the page index
 * and rebinds through BuildDataSource. An "info" row command finds the ID or Email column and
 * redirects to the member settings page with that cell's text.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belririo.AML.Web;
using Belririo.AML.Engine;

namespace AML
{
	public class Members : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		/// <summary>
		/// Row offset of the first member on the current page. It is not kept across postbacks, so
		/// each path sets it before BuildDataSource runs.
		/// </summary>
		private int m_nIndex = 0;
		protected System.Web.UI.WebControls.DataGrid MembersGrid;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help1;
		protected Belririo.AML.Web.Header Header1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if( ! Page.IsPostBack )
			{
				
				m_nIndex = 0;
				MembersGrid.VirtualItemCount = RemoteController.Remote.CountMembers();

				BuildDataSource();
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
			this.MembersGrid.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.OnItemCommand);
			this.Load += new System.EventHandler(this.Page_Load);
			Help1.BindedCheckbox = Header1.HelpBox;
		}
		#endregion

		protected void MembersGrid_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			// Converts the page index to a row offset; for example, page 2 with a PageSize of 10
			// gives 20.
			m_nIndex = e.NewPageIndex * MembersGrid.PageSize;
			
			MembersGrid.CurrentPageIndex = e.NewPageIndex;

			this.BuildDataSource();
		}

		private void BuildDataSource()
		{
			MembersGrid.DataSource = RemoteController.Remote.GetMembers( m_nIndex, MembersGrid.PageSize );
			MembersGrid.DataBind();
		}

		/// <summary>
		/// Returns the index of the first bound column on "ID" at once. Failing that, it returns
		/// the last bound "Email" column it found, and if there is neither it throws.
		/// </summary>
		private int FindIDColumn()
		{
			int nResult = -1;
			
			// First seek for ID column
			for(int i=0; i<MembersGrid.Columns.Count; i++)
				if(MembersGrid.Columns[i] is BoundColumn)
					if((MembersGrid.Columns[i] as BoundColumn).DataField == "ID")
						return i;
					else
						if((MembersGrid.Columns[i] as BoundColumn).DataField == "Email")
						nResult = i;

			if(nResult < 0)
				throw new Exception("The Grid with Lists has no ID or Email column. Add one of those columns.");
			
			return nResult;
		}

		protected bool GetShowDetailsVisibility()
		{
			return false;
		}

		protected string GetAdaptiveText(int ID)
		{
			// Maps the listed minute counts to labels, so 1440 gives "1 day". Any other value,
			// such as 30, comes back as its plain number.
			switch(ID)
			{
				case 1: return "1 minute";
				case 2: return "2 minutes";
				case 5: return "5 minutes";
				case 10: return "10 minutes";
				case 20: return "20 minutes";
				case 60: return "1 hour";
				case 120: return "2 hours";
				case 360: return "6 hours";
				case 720: return "12 hours";
				case 1440: return "1 day";
				case 2880: return "2 days";
				case 4320: return "3 days";
				case 5760: return "4 days";
				case 10080: return "1 week";
				case 20160: return "2 weeks";
				default: return ID.ToString();
			}
		}

		private void OnItemCommand(object sender, DataGridCommandEventArgs e)
		{
			// Determine selected item
			if(e.CommandName.ToLower().Equals("info"))
			{
				Response.Redirect("~/MemberSettings.aspx?ID=" + HttpUtility.UrlEncode(e.Item.Cells[FindIDColumn()].Text), true);
			}
		}
	}
}
