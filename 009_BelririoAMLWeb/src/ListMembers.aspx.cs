/*
 * Lists the members of the list given by the query-string ID in a pageable, editable DataGrid, and
 * lists its nested lists in a second grid. The Get…Text and Get…Index helpers turn engine enums
 * into display text and dropdown indexes for the grid templates. The On…Change handlers map the
 * selected dropdown index back to an enum and assign it on the settings of the row being edited,
 * which they obtain through MLS. OnItemCommand handles the Edit, Cancel and Unsubscribe row
 * commands, and each of them rebinds the grid from a fresh member array. Each index helper and its
 * change handler use the same order, so changing one requires changing the other.
 */
namespace Belririo.AML.Web
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Belririo;
	using AML.Engine;

	public class ListMembers : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label Email;
		protected string Ln;
		protected System.Web.UI.WebControls.Label Count;
		protected System.Web.UI.WebControls.Label HostName;
		protected System.Web.UI.WebControls.DataGrid UserSubsGrid;
		protected System.Web.UI.WebControls.DropDownList AdaptiveFrequency;
		protected System.Web.UI.WebControls.Button Save;
		protected System.Web.UI.WebControls.HyperLink EditList;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help1;
		protected System.Web.UI.WebControls.DataGrid NestedGrid;
		protected Header Header1;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder ShowNestedList;

		/// <summary>
		/// Any value without a case, Regular included, is shown as "May Post".
		/// </summary>
		protected string GetPermissionText(Belririo.AML.Engine.ListPermission nPerm)
		{
			switch((int)nPerm)
			{
				case (int)Belririo.AML.Engine.ListPermission.Forbidden: return "Forbidden";
				case (int)Belririo.AML.Engine.ListPermission.AlwaysModerated: return "Allways moderated";
				case (int)Belririo.AML.Engine.ListPermission.NeverModerated: return "Never moderated";
				case (int)Belririo.AML.Engine.ListPermission.Moderator: return "Moderator";
				default: return "May Post";		// Default is OK to show in case the Code changes.
			}
		}

		/// <summary>
		/// Direct and any value without a case are shown as "Direct", and NoMails is shown as
		/// "Pause".
		/// </summary>
		protected string GetDeliveryModeText(Belririo.AML.Engine.SubscribeMethod SM)
		{
			switch((Belririo.AML.Engine.SubscribeMethod)SM)
			{
				case Belririo.AML.Engine.SubscribeMethod.Adaptive: return "Adaptive";
				case Belririo.AML.Engine.SubscribeMethod.Digest: return "Digest";
				case Belririo.AML.Engine.SubscribeMethod.NoMails: return "Pause";
				default: return "Direct";
			}
		}

		protected string GetSubscribedText(DateTime dtSubs)
		{
			return dtSubs.ToShortDateString();
		}
		
		/// <summary>
		/// Daily and any value without a case are shown as "daily".
		/// </summary>
		protected string GetDigestDayText(Belririo.AML.Engine.DigestFrequency DF)
		{
			switch((Belririo.AML.Engine.DigestFrequency)DF)
			{
				case Belririo.AML.Engine.DigestFrequency.OnWeekdays: return "weekdays";
				case Belririo.AML.Engine.DigestFrequency.Monday: return "Monday";
				case Belririo.AML.Engine.DigestFrequency.Tuesday: return "Tuesday";
				case Belririo.AML.Engine.DigestFrequency.Wednesday: return "Wednesday";
				case Belririo.AML.Engine.DigestFrequency.Thursday: return "Thursday";
				case Belririo.AML.Engine.DigestFrequency.Friday: return "Friday";
				case Belririo.AML.Engine.DigestFrequency.Saturday: return "Satruday";
				case Belririo.AML.Engine.DigestFrequency.Sunday: return "Sunday";
				default: return "daily";
			}
		}

		/// <summary>
		/// The hour is not zero-padded, so 9 gives "9:00".
		/// </summary>
		protected string GetDigestTimeText(int nHour)
		{
			return nHour.ToString() + ":00";
		}

		/// <summary>
		/// Direct maps to 0, Adaptive to 1, Digest to 2 and NoMails to 3; OnDMChange maps these
		/// indexes back.
		/// </summary>
		protected int GetDeliveryModeIndex(Belririo.AML.Engine.SubscribeMethod SM)
		{
			switch((Belririo.AML.Engine.SubscribeMethod)SM)
			{
				case Belririo.AML.Engine.SubscribeMethod.Adaptive: return 1;
				case Belririo.AML.Engine.SubscribeMethod.Digest: return 2;
				case Belririo.AML.Engine.SubscribeMethod.NoMails: return 3;
				default: return 0;
			}
		}

		/// <summary>
		/// The new method is assigned on the object that MLS returns, and no separate save call is
		/// made here. The handler needs a row in edit mode, because MLS reads the row at
		/// EditItemIndex.
		/// </summary>
		protected void OnDMChange(System.Object sender, System.EventArgs e)
		{		
			Belririo.AML.Engine.MemberListSettings MS = MLS;
			switch((sender as DropDownList).SelectedIndex)
			{
				case 1: MS.SubscriptionMethod = Belririo.AML.Engine.SubscribeMethod.Adaptive; break;
				case 2: MS.SubscriptionMethod = Belririo.AML.Engine.SubscribeMethod.Digest; break;
				case 3: MS.SubscriptionMethod = Belririo.AML.Engine.SubscribeMethod.NoMails; break;
				default: MS.SubscriptionMethod = Belririo.AML.Engine.SubscribeMethod.Direct; break;
			}
		}
		/// <summary>
		/// Index 0 means Daily, 1 means weekdays, and 2 to 8 mean Monday through Sunday, which is
		/// the inverse of GetDigestSettDayIndex. The casts through int leave the value unchanged.
		/// </summary>
		protected void OnDigestSettDayChange(System.Object sender, System.EventArgs e)
		{		
			Belririo.AML.Engine.MemberListSettings MS = MLS;
			switch((sender as DropDownList).SelectedIndex)
			{
				case 1: MS.DigestFrequency = (Belririo.AML.Engine.DigestFrequency) (int)Belririo.AML.Engine.DigestFrequency.OnWeekdays;break;
				case 2: MS.DigestFrequency = (Belririo.AML.Engine.DigestFrequency)(int)Belririo.AML.Engine.DigestFrequency.Monday;break;
				case 3: MS.DigestFrequency = (Belririo.AML.Engine.DigestFrequency)(int)Belririo.AML.Engine.DigestFrequency.Tuesday; break;
				case 4: MS.DigestFrequency = (Belririo.AML.Engine.DigestFrequency)(int)Belririo.AML.Engine.DigestFrequency.Wednesday; break;
				case 5: MS.DigestFrequency = (Belririo.AML.Engine.DigestFrequency)(int)Belririo.AML.Engine.DigestFrequency.Thursday; break;
				case 6: MS.DigestFrequency = (Belririo.AML.Engine.DigestFrequency)(int)Belririo.AML.Engine.DigestFrequency.Friday; break;
				case 7: MS.DigestFrequency = (Belririo.AML.Engine.DigestFrequency)(int)Belririo.AML.Engine.DigestFrequency.Saturday; break;
				case 8: MS.DigestFrequency = (Belririo.AML.Engine.DigestFrequency)(int)Belririo.AML.Engine.DigestFrequency.Sunday; break;
				default : MS.DigestFrequency = (Belririo.AML.Engine.DigestFrequency)(int)Belririo.AML.Engine.DigestFrequency.Daily; break;
			}
		}

		/// <summary>
		/// The selected index is stored directly as the digest hour, so index 7 means 7:00,
		/// matching the identity mapping in GetDigestShiftIndex.
		/// </summary>
		protected void OnDigestSettTimeChange(System.Object sender, System.EventArgs e)
		{		
			Belririo.AML.Engine.MemberListSettings MS = MLS;
			MS.DigestShift = (sender as DropDownList).SelectedIndex;
		}

		/// <summary>
		/// Index 0 means Forbidden, 1 AlwaysModerated, 2 Regular, 3 NeverModerated and 4 Moderator,
		/// and any other index falls back to Forbidden, mirroring GetPermissionIndex.
		/// </summary>
		protected void OnPermissionChange(System.Object sender, System.EventArgs e)
		{		
			Belririo.AML.Engine.MemberListSettings MS = MLS;
			Belririo.AML.Engine.ListPermission nPerm = MLS.Permission;
			Belririo.AML.Engine.ListPermission nPermission = Belririo.AML.Engine.ListPermission.Forbidden;
			switch((sender as DropDownList).SelectedIndex)
			{
				case 0: nPermission = Belririo.AML.Engine.ListPermission.Forbidden; break;
				case 1: nPermission = Belririo.AML.Engine.ListPermission.AlwaysModerated; break;
				case 2: nPermission = Belririo.AML.Engine.ListPermission.Regular; break;
				case 3: nPermission = Belririo.AML.Engine.ListPermission.NeverModerated; break;
				case 4: nPermission = Belririo.AML.Engine.ListPermission.Moderator; break;
				default: nPermission = Belririo.AML.Engine.ListPermission.Forbidden; break;
			}
			MS.Permission = nPermission;
		}

		/// <summary>
		/// Returns the position of the first BoundColumn bound to "ID", and throws if the grid has
		/// none. MLS uses it to read the key of the edited row.
		/// </summary>
		private int FindIDColumn()
		{
			for(int i = 0; i < this.UserSubsGrid.Columns.Count; i++)
				if(this.UserSubsGrid.Columns[i] is BoundColumn && (this.UserSubsGrid.Columns[i] as BoundColumn).DataField == "ID")
					return i;

			throw new Exception("The Grid with UserSubs has no ID column. Add this column.");
		}
		/// <summary>
		/// Inverse of OnDigestSettDayChange, where Daily and values without a case give 0.
		/// </summary>
		protected int GetDigestSettDayIndex(Belririo.AML.Engine.DigestFrequency DF)
		{
			switch((Belririo.AML.Engine.DigestFrequency)DF)
			{
				case Belririo.AML.Engine.DigestFrequency.OnWeekdays: return 1;
				case Belririo.AML.Engine.DigestFrequency.Monday: return 2;
				case Belririo.AML.Engine.DigestFrequency.Tuesday: return 3;
				case Belririo.AML.Engine.DigestFrequency.Wednesday: return 4;
				case Belririo.AML.Engine.DigestFrequency.Thursday: return 5;
				case Belririo.AML.Engine.DigestFrequency.Friday: return 6;
				case Belririo.AML.Engine.DigestFrequency.Saturday: return 7;
				case Belririo.AML.Engine.DigestFrequency.Sunday: return 8;
				default: return 0;
			}
		}

		/// <summary>
		/// Values without a case give 0, which is the Forbidden position.
		/// </summary>
		protected int GetPermissionIndex(Belririo.AML.Engine.ListPermission Perm)
		{
			switch((int)Perm)
			{
				case (int)Belririo.AML.Engine.ListPermission.Forbidden: return 0;
				case (int)Belririo.AML.Engine.ListPermission.AlwaysModerated: return 1;
                case (int)Belririo.AML.Engine.ListPermission.Regular: return 2;
				case (int)Belririo.AML.Engine.ListPermission.NeverModerated: return 3;
				case (int)Belririo.AML.Engine.ListPermission.Moderator: return 4;
				default: return 0;		// Default is OK to show in case the Code changes.
			}		
		}

		/// <summary>
		/// The digest hour and the dropdown index are the same number.
		/// </summary>
		protected int GetDigestShiftIndex(int nHour)
		{
			return nHour;
		}
		/// <summary>
		/// Only valid while a row is in edit mode, because Items[-1] throws when EditItemIndex is
		/// -1. It first checks that the list exists, then passes the text of the edited row's ID
		/// cell to GetMemberListSettings.
		/// </summary>
		protected Belririo.AML.Engine.MemberListSettings MLS 
		{
			get
			{
				List tmpList = RemoteController.Remote.GetList(int.Parse(Request["ID"]));
				if(tmpList == null)
					Response.Redirect("AuthorizationFailed.aspx", true);
				return RemoteController.Remote.GetMemberListSettings(this.UserSubsGrid.Items[UserSubsGrid.EditItemIndex].Cells[this.FindIDColumn()].Text);
			}
		}

		/// <summary>
		/// On the first request the page binds the member grid, the count, the address, the edit
		/// link and the nested-list grid. Postbacks rebind nothing here and rely on the grids' view
		/// state and on the event handlers below.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				List tmpList = RemoteController.Remote.GetList(int.Parse(Request["ID"]));
				if(tmpList == null)
					Response.Redirect("AuthorizationFailed.aspx", true);
				// Load up list settings to the grid.
				Belririo.AML.Engine.MemberListSettings[] arMemberList = tmpList.GetMembers();

				this.Header1.ListName = tmpList.Email;

				this.Ln = tmpList.Name;
                
				this.UserSubsGrid.DataSource = arMemberList;
				this.UserSubsGrid.DataBind();
				// The count is the full member total, not the number of rows on the current page.
				this.Count.Text = arMemberList.Length.ToString();
				this.Email.Text = tmpList.Email;
				this.EditList.NavigateUrl = "ListSettings.aspx?ID=" + tmpList.ID.ToString();
                
				Belririo.AML.Engine.List[] lists = tmpList.GetNestedLists();

				this.NestedGrid.DataSource = lists;
				this.NestedGrid.DataBind();

				// The nested-list section stays hidden unless the list has nested lists.
				if(lists.Length > 0)
					this.ShowNestedList.Visible = true;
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
		/// <summary>
		/// CurrentPageIndex is set before DataBind, so the grid renders the requested page of the
		/// freshly loaded member array.
		/// </summary>
		protected void OnNewPage(Object Sender, DataGridPageChangedEventArgs e)
		{
			List tmpList = RemoteController.Remote.GetList(int.Parse(Request["ID"]));
			if(tmpList == null)
				Response.Redirect("AuthorizationFailed.aspx", true);
			// Load up list settings to the grid.
			Belririo.AML.Engine.MemberListSettings[] arMemberList = tmpList.GetMembers();

			this.Header1.ListName = tmpList.Email;

			this.UserSubsGrid.CurrentPageIndex = e.NewPageIndex;
			this.UserSubsGrid.DataSource = arMemberList;
			this.UserSubsGrid.DataBind();
		}

		/// <summary>
		/// Each command rebinds from a new GetMembers call, so the grid reflects the engine's
		/// current state after the change.
		/// </summary>
		protected void OnItemCommand(object sender, DataGridCommandEventArgs e)
		{
			if(e.CommandName == "Edit")
			{
				// Selecting the clicked row for editing makes DataBind render that row with its
				// edit template.
				this.UserSubsGrid.EditItemIndex = e.Item.ItemIndex;
				List tmpList = RemoteController.Remote.GetList(int.Parse(Request["ID"]));
				if(tmpList == null)
					Response.Redirect("AuthorizationFailed.aspx", true);
				// Load up list settings to the grid.
				Belririo.AML.Engine.MemberListSettings[] arMemberList = tmpList.GetMembers();
				this.UserSubsGrid.DataSource = arMemberList;
				this.UserSubsGrid.DataBind();
				this.Count.Text = arMemberList.Length.ToString();
				this.Email.Text = tmpList.Email;
				this.EditList.NavigateUrl = "ListSettings.aspx?ID=" + tmpList.ID.ToString();
			}
			else if(e.CommandName == "Cancel")
			{
				// An index of -1 leaves no row in edit mode.
				this.UserSubsGrid.EditItemIndex = -1;
				List tmpList = RemoteController.Remote.GetList(int.Parse(Request["ID"]));
				if(tmpList == null)
					Response.Redirect("AuthorizationFailed.aspx", true);
				// Load up list settings to the grid.
				Belririo.AML.Engine.MemberListSettings[] arMemberList = tmpList.GetMembers();
				this.UserSubsGrid.DataSource = arMemberList;
				this.UserSubsGrid.DataBind();
				this.Count.Text = arMemberList.Length.ToString();
				this.Email.Text = tmpList.Email;
				this.EditList.NavigateUrl = "ListSettings.aspx?ID=" + tmpList.ID.ToString();
			}
			else if(e.CommandName == "Unsubscribe")
			{
				// The clicked row is put in edit mode first, because MLS reads the member key from
				// the row at EditItemIndex.
				UserSubsGrid.EditItemIndex = e.Item.ItemIndex;
				List tmpList = RemoteController.Remote.GetList(int.Parse(Request["ID"]));
				Belririo.AML.Engine.MemberListSettings mlsSettings = MLS;
				mlsSettings.Member.UnsubscribeToListWithRules(tmpList.ID);
				if(tmpList == null)
					Response.Redirect("AuthorizationFailed.aspx", true);
				// Load up list settings to the grid.
				Belririo.AML.Engine.MemberListSettings[] arMemberList = tmpList.GetMembers();
				// Edit mode is cleared after unsubscribing, so the rebound grid shows no row being
				// edited.
				this.UserSubsGrid.EditItemIndex = -1;
				this.UserSubsGrid.DataSource = arMemberList;
				this.UserSubsGrid.DataBind();
				this.Count.Text = arMemberList.Length.ToString();
				this.Email.Text = tmpList.Email;
				this.EditList.NavigateUrl = "ListSettings.aspx?ID=" + tmpList.ID.ToString();
			}
		}
	}
}
