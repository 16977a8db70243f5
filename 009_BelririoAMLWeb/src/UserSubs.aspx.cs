/*
 * Shows a member's list subscriptions in a grid and lets the member, or the admin, edit per-list
 * delivery settings, unsubscribe, and set the member's adaptive frequency. DisplayMember resolves
 * and caches the member on first use, checking rights and choosing the Green or Brown panel.
 * Settings caches that member's subscription settings, which Page_Load sets as the grid source on
 * every request. MLS loads the settings of the row in edit mode by reading the text of its ID
 * column, and the change handlers write dropdown selections into it. The Get helpers turn enum and
 * number values into dropdown positions and display text, each matching a handler's mapping.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belririo;
using Belririo.AML.Engine;
using Belririo.Web.UI;
using Belririo.Web.UI.WebControls;
using ListItem=System.Web.UI.WebControls.ListItem;
using DataGrid=System.Web.UI.WebControls.DataGrid;
using Label=System.Web.UI.WebControls.Label;

namespace Belririo.AML.Web
{
	public class UserSubs : System.Web.UI.Page
	{
		protected Header Header1;
		protected DataGrid UserSubsGrid;

		protected Label Email;
		protected System.Web.UI.WebControls.Label Count;
		protected Label HostName;

		protected DropDownList AdaptiveFrequency;
		
		protected Button Save;
		protected ConditionalPlaceHolder Help1;
		protected PlaceHolder Green;
		protected PlaceHolder Brown;
		protected HtmlForm Form1;
		protected string MN;
		
		#region MLS
		/// <summary>
		/// Per-request caches behind Settings, DisplayMember and MLS; each is filled on first
		/// access and never cleared.
		/// </summary>
		MemberListSettings[] m_aSettings = null;
		Member m_oMember = null;
		MemberListSettings m_oMLS = null;
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The source is set on every request so the edit, cancel and paging handlers can
			// rebind; the first Settings access also resolves DisplayMember and picks the panel.
			UserSubsGrid.DataSource = Settings;
			Count.Text = Settings.Length.ToString();
			UserSubsGrid.VirtualItemCount = Settings.Length;
			if (!IsPostBack)
			{
			
				Email.Text = DisplayMember.MainEmailAddress;
				Header1.MemberEmail =DisplayMember.MainEmailAddress;
				Header1.MemberName = DisplayMember.FullName;
				MN = DisplayMember.FullName;
				HostName.Text = RemoteController.Remote.AML.HostName;

				// Maps the stored frequency to the position that Save_Click maps back, e.g. 60
				// selects index 5; a value not in the list selects index 1, which Save_Click would
				// store as 2.
				switch(DisplayMember.AdaptiveFrequency)
				{
					case 1: AdaptiveFrequency.SelectedIndex = 0; break;
					case 2: AdaptiveFrequency.SelectedIndex = 1; break;
					case 5: AdaptiveFrequency.SelectedIndex = 2; break;
					case 10: AdaptiveFrequency.SelectedIndex = 3; break;
					case 20: AdaptiveFrequency.SelectedIndex = 4; break;
					case 60: AdaptiveFrequency.SelectedIndex = 5; break;
					case 120: AdaptiveFrequency.SelectedIndex = 6; break;
					case 360: AdaptiveFrequency.SelectedIndex = 7; break;
					case 720: AdaptiveFrequency.SelectedIndex = 8; break;
					case 1440: AdaptiveFrequency.SelectedIndex = 9; break;
					case 2880: AdaptiveFrequency.SelectedIndex = 10; break;
					case 4320: AdaptiveFrequency.SelectedIndex = 11; break;
					case 5760: AdaptiveFrequency.SelectedIndex = 12; break;
					case 10080: AdaptiveFrequency.SelectedIndex = 13; break;
					case 20160: AdaptiveFrequency.SelectedIndex = 14; break;
					default: 	AdaptiveFrequency.SelectedIndex=1; break;
				}
				// The grid is bound only on the first load; later binds come from the edit, cancel
				// and paging handlers.
				UserSubsGrid.DataBind();
		    }
		}
		protected int GetDeliveryModeIndex(SubscribeMethod SM)
		{
			switch(SM)
			{
				case SubscribeMethod.Adaptive: return 1;
				case SubscribeMethod.Digest: return 2;
				case SubscribeMethod.NoMails: return 3;
				// Direct and any other value map to position 0, matching the default branch of
				// OnDMChange.
				default: return 0;
			}
		}
		protected string GetDeliveryModeText(SubscribeMethod SM)
		{
			switch(SM)
			{
				case SubscribeMethod.Adaptive: return "Adaptive";
				case SubscribeMethod.Digest: return "Digest";
				case SubscribeMethod.NoMails: return "Pause";
				default: return "Direct";
			}
		}
		protected int GetDigestSettDayIndex(DigestFrequency DF)
		{
			switch(DF)
			{
				case DigestFrequency.OnWeekdays: return 1;
				case DigestFrequency.Monday: return 2;
				case DigestFrequency.Tuesday: return 3;
				case DigestFrequency.Wednesday: return 4;
				case DigestFrequency.Thursday: return 5;
				case DigestFrequency.Friday: return 6;
				case DigestFrequency.Saturday: return 7;
				case DigestFrequency.Sunday: return 8;
				default: return 0;
			}
		}
		protected int GetDigestShiftIndex(int nHour)
		{
			// The hour is the index, so dropdown item i stands for hour i; OnDigestSettTimeChange
			// stores the index back as the hour.
			return nHour;
		}
		
		protected string GetDigestDayText(DigestFrequency DF)
		{
			switch(DF)
			{
				case DigestFrequency.OnWeekdays: return "weekdays";
				case DigestFrequency.Monday: return "Monday";
				case DigestFrequency.Tuesday: return "Tuesday";
				case DigestFrequency.Wednesday: return "Wednesday";
				case DigestFrequency.Thursday: return "Thursday";
				case DigestFrequency.Friday: return "Friday";
				case DigestFrequency.Saturday: return "Satruday";
				case DigestFrequency.Sunday: return "Sunday";
				default: return "daily";
			}
		}
		protected string GetDigestTimeText(int nHour)
		{
			// No padding: hour 7 gives 7:00, hour 18 gives 18:00.
			return nHour.ToString() + ":00";
		}
		/// <summary>
		/// Returns the position of the first entry at or above the limit, which for an ascending
		/// pole is the smallest entry covering it; with 0, 1024 and 10240, a limit of 5000 gives 2
		/// and 0 gives 0. A limit above every entry gives the last position, and an empty array
		/// gives -1.
		/// </summary>
		protected int GetLimitIndex(int nLimit, int[] pole)
		{
			int i = 0;
			foreach(int j in pole)
			{
				if(j>=nLimit)return i;
				i++;
			}
			return i - 1;
		}
		protected string GetLimitText(int nLimit)
		{
			// Each step divides by a power of 1024 with truncation: 500 gives 500, 1536 gives 1k,
			// 3000000 gives 2M; negative values pass the first size test and print unchanged.
			if(nLimit==0)return "none";
			if(nLimit/(1024)<1) return nLimit.ToString() + "";
			if(nLimit/(1024*1024)<1) return (nLimit/1024).ToString() + "k";
			if(nLimit/(1024*1024*1024)<1) return (nLimit/(1024*1024)).ToString()+"M" ;
			return (nLimit/(1024*1024*1024)).ToString() + "G";
		}
		protected string GetSubscribedText(DateTime dtSubs)
		{
			return dtSubs.ToShortDateString();
		}
		protected string GetPermissionText(ListPermission nPerm)
		{
			switch(nPerm)
			{
				case ListPermission.Forbidden: return "Forbidden";
				case ListPermission.AlwaysModerated: return "Allways moderated";
				case ListPermission.NeverModerated: return "Never moderated";
				case ListPermission.Moderator: return "Moderator";
				default: return "May Post";
			}
		}
		protected void OnDMChange(object sender, System.EventArgs e)
		{
			// Needs a row in edit mode, because MLS reads the row at EditItemIndex; the sender
			// must be a DropDownList whose positions follow GetDeliveryModeIndex.
			switch((sender as DropDownList).SelectedIndex)
			{
				case 1: MLS.SubscriptionMethod = SubscribeMethod.Adaptive; break;
				case 2: MLS.SubscriptionMethod = SubscribeMethod.Digest; break;
				case 3: MLS.SubscriptionMethod = SubscribeMethod.NoMails; break;
				default: MLS.SubscriptionMethod = SubscribeMethod.Direct; break;
			}
		}
		protected void OnDigestSettDayChange(object sender, System.EventArgs e)
		{
			switch((sender as DropDownList).SelectedIndex)
			{
				case 1: MLS.DigestFrequency = DigestFrequency.OnWeekdays; break;
				case 2: MLS.DigestFrequency = DigestFrequency.Monday; break;
				case 3: MLS.DigestFrequency = DigestFrequency.Tuesday; break;
				case 4: MLS.DigestFrequency = DigestFrequency.Wednesday; break;
				case 5: MLS.DigestFrequency = DigestFrequency.Thursday; break;
				case 6: MLS.DigestFrequency = DigestFrequency.Friday; break;
				case 7: MLS.DigestFrequency = DigestFrequency.Saturday; break;
				case 8: MLS.DigestFrequency = DigestFrequency.Sunday; break;
				// Position 0 and any unlisted position select Daily, the counterpart of the
				// default in GetDigestSettDayIndex.
				default: MLS.DigestFrequency = DigestFrequency.Daily; break;
			}
		}
		
		protected void OnDigestSettTimeChange(object sender, System.EventArgs e)
		{
			MLS.DigestShift = (sender as DropDownList).SelectedIndex;
		}
		/// <summary>
		/// Though shaped as an event handler, this pushes MLS.DigestShift into the sender so the
		/// list shows the stored hour.
		/// </summary>
		protected void GetDigestSettTimeIndex(object sender, System.EventArgs e)
		{
			(sender as DropDownList).SelectedIndex = MLS.DigestShift;
		}
		protected void OnTextLimitChange(object sender, System.EventArgs e)
		{
			// The selected item's Value must parse as an integer; GetLimitIndex maps such a stored
			// limit back to a position.
			MLS.TextLimit = int.Parse((sender as DropDownList).Items[(sender as DropDownList).SelectedIndex].Value);
		}
		protected void OnAttLimitChange(object sender, System.EventArgs e)
		{
			MLS.AttachmentsLimit = int.Parse((sender as DropDownList).Items[(sender as DropDownList).SelectedIndex].Value);
		}
		
		protected void OnDisplayListCommand(Object Sender, CommandEventArgs e)
		{
			if(e.CommandName=="DisplayList")
			{
				// Skips the first character of the argument and parses the next ten as the list
				// ID, so it needs at least eleven characters; e.g. x0000000042 opens ListInfo for
				// ID 42.
				int nID = int.Parse(e.CommandArgument.ToString().Substring(1, 10));
				Response.Redirect("ListInfo.aspx?ID=" + nID.ToString());
			}
		}
		
		protected void OnItemCommand(object sender, DataGridCommandEventArgs e)
		{
			if(e.CommandName=="Update")
			{
			    MemberListSettings MLS = this.MLS;
			}
			if(e.CommandName=="Edit")
			{
				// Edit and Cancel only move EditItemIndex and rebind; the source was already set
				// in Page_Load.
				UserSubsGrid.EditItemIndex = e.Item.ItemIndex;
				UserSubsGrid.DataBind();
			}
			if(e.CommandName=="Cancel")
			{
				UserSubsGrid.EditItemIndex = -1;
				UserSubsGrid.DataBind();
			}
			if(e.CommandName=="Unsubscribe")
			{
				// The ID cell text of the clicked row selects the settings, and the member is
				// unsubscribed from that settings' list.
				MemberListSettings MLS = RemoteController.Remote.GetMemberListSettings(UserSubsGrid.Items[e.Item.ItemIndex].Cells[FindIDColumn()].Text);
				DisplayMember.UnsubscribeToListWithRules(MLS.List.ID);
			}
		}
		/// <summary>
		/// Scans only BoundColumn entries for a matching DataField and throws when none matches.
		/// </summary>
		private int FindColumn(string strColumn)
		{
			for( int i = 0; i < UserSubsGrid.Columns.Count; i++)
			{
				if (UserSubsGrid.Columns[i] is BoundColumn)
				{
					if ((UserSubsGrid.Columns[i] as BoundColumn).DataField == strColumn)
					{
						return i;
					}
				} 
			}
			throw new Exception("The Grid with UserSubs has no ID column. Add this column.");
		}
		/// <summary>
		/// The same search fixed to the ID field; MLS and the Unsubscribe command depend on the
		/// grid having such a bound column.
		/// </summary>
		private int FindIDColumn()
		{
			for( int i = 0; i < UserSubsGrid.Columns.Count; i++)
			{
				if (UserSubsGrid.Columns[i] is BoundColumn)
				{
					if ((UserSubsGrid.Columns[i] as BoundColumn).DataField == "ID")
					{
						return i;
					}
				} 
			}
			throw new Exception("The Grid with UserSubs has no ID column. Add this column.");
		}
		
		protected MemberListSettings MLS
		{
			get
			{
				// Requires a row in edit mode; with EditItemIndex at -1 the Items lookup throws.
				if(m_oMLS == null)
					m_oMLS = RemoteController.Remote.GetMemberListSettings(UserSubsGrid.Items[UserSubsGrid.EditItemIndex].Cells[FindIDColumn()].Text);
				return m_oMLS;
			}
		}
		#endregion
		protected void Save_Click(object sender, System.EventArgs e)
		{
			// Positions outside 0 to 14 leave the frequency unchanged.
			switch(AdaptiveFrequency.SelectedIndex)
			{
				case 0:DisplayMember.AdaptiveFrequency = 1;break;
				case 1:DisplayMember.AdaptiveFrequency = 2;break;
				case 2:DisplayMember.AdaptiveFrequency = 5;break;
				case 3:DisplayMember.AdaptiveFrequency = 10;break;
				case 4:DisplayMember.AdaptiveFrequency = 20;break;
				case 5:DisplayMember.AdaptiveFrequency = 60;break;
				case 6:DisplayMember.AdaptiveFrequency = 120;break;
				case 7:DisplayMember.AdaptiveFrequency = 360;break;
				case 8:DisplayMember.AdaptiveFrequency =720;break;
				case 9:DisplayMember.AdaptiveFrequency =1440;break;
				case 10:DisplayMember.AdaptiveFrequency =2880;break;
				case 11:DisplayMember.AdaptiveFrequency =4320;break;
				case 12:DisplayMember.AdaptiveFrequency =5760;break;
				case 13:DisplayMember.AdaptiveFrequency =10080;break;
				case 14:DisplayMember.AdaptiveFrequency =20160;break;
			}
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.Load += new System.EventHandler(this.Page_Load);
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			Help1.BindedCheckbox = Header1.HelpBox;
		}
		#endregion
		protected void UserSubsGrid_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			UserSubsGrid.CurrentPageIndex = e.NewPageIndex;
			// Rebinds the whole page, not only the grid, with the source Page_Load set.
			this.DataBind();
		}
		
		private Member DisplayMember
		{
			get
			{
				// With neither email nor ID the signed-in user is used and Green is shown.
				// Otherwise Brown is shown, ID wins over email, an unknown member ends the request
				// with a redirect, and only that member or the admin may go on.
				if (m_oMember == null)
				{
					this.Green.Visible = false;
					this.Brown.Visible = false;
				
					string strMail = this.Request["email"] ;
					string strID = this.Request["ID"] ;
				
					if (strMail == null & strID == null)
					{
						strMail =( m_oMember = Global.AuthenticatedUser(this.Context)).MainEmailAddress;
						this.Green.Visible = true;
					}
					else
					{
						this.Brown.Visible = true;
					
						if (strID != null)
						{
							m_oMember = RemoteController.Remote.GetMember(int.Parse(strID));
							if (m_oMember == null) Response.Redirect("AuthorizationFailed.aspx", true);
						}
						else
						{
							m_oMember = RemoteController.Remote.FindMemberByEmail(strMail);
							if (m_oMember == null) Response.Redirect("AuthorizationFailed.aspx", true);
						}
						if (m_oMember.Equals(Global.AuthenticatedUser(this.Context)) == false && Global.AuthenticatedUser(this.Context).Equals(RemoteController.Remote.AML.Admin) == false)
							Response.Redirect("AuthorizationFailed.aspx", true);
					}
				}
				return m_oMember;
			}
		}
		private MemberListSettings[] Settings
		{
			get
			{
				// Fetched once per request through DisplayMember, so the first access also runs
				// the member lookup and rights check.
				if(m_aSettings == null)
					m_aSettings = DisplayMember.GetSubsriptionSettings();
				return m_aSettings;
			}
		}
	}
}
