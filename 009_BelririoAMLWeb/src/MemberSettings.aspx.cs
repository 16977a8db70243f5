/*
 * Code-behind for a page that shows and edits one mailing-list member's settings. Page_Load picks
 * the member from the ID or email query value, or falls back to the signed-in user. It redirects
 * to AuthorizationFailed.aspx unless the signed-in user is that member or the list admin. On the
 * first request it copies the member's addresses, bounce counts, photo, signature and delivery
 * options into the controls. Save_Click finds the same member again from the query string and
 * writes the control values back to it, using switch tables that mirror those in Page_Load.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Belririo.AML.Web
{
	public class MemberSettings : System.Web.UI.Page
	{
		/// <summary>
		/// ASP.NET binds each protected control field to the markup control with the same ID, so
		/// renaming a field or an ID without the other leaves it null at runtime.
		/// </summary>
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder HelpHeader;
		protected System.Web.UI.WebControls.TextBox PrimaryEmail;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help1;
		
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder1;
		protected System.Web.UI.WebControls.TextBox FullName;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder2;
		protected System.Web.UI.WebControls.DropDownList AdaptiveFrequency;
		
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder3;
		protected System.Web.UI.WebControls.TextBox CharSet;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder4;
		
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder5;
		protected System.Web.UI.WebControls.CheckBox RequiredSelfModeratedMessages;
		
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder6;
		
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder7;
		protected System.Web.UI.WebControls.TextBox Textbox8;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder8;
		protected System.Web.UI.WebControls.TextBox Textbox9;
		
		protected System.Web.UI.WebControls.TextBox Succesfull;
		protected System.Web.UI.WebControls.TextBox SecondaryEmail1;
		protected System.Web.UI.WebControls.TextBox SecondaryEmail2;
		protected System.Web.UI.WebControls.TextBox SecondaryEmail3;
		protected System.Web.UI.WebControls.TextBox SecondaryEmail4;
		protected System.Web.UI.WebControls.TextBox SecondaryEmail5;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help2;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help3;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help4;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help5;
		protected System.Web.UI.WebControls.RadioButtonList SendFormat;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help6;
	
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help7;
		protected System.Web.UI.WebControls.Button Save;
		protected System.Web.UI.WebControls.RadioButtonList DontKnow;
		protected System.Web.UI.WebControls.RadioButtonList SendImageOption;
		protected System.Web.UI.WebControls.RangeValidator RangeValidator1;
		protected System.Web.UI.WebControls.Table MainTable;
		protected System.Web.UI.WebControls.TableCell MainHeader;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder9;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help99;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help8;
		protected Header Header1;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Red;
		protected System.Web.UI.WebControls.CheckBox Help;
		protected System.Web.UI.WebControls.Label HelpLabel;
		protected System.Web.UI.WebControls.CheckBox ReceiveCopies;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help9;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Brown;
		/// <summary>
		/// DM1 and DM2 are shown only for a real member and hidden for the member whose ID is 0.
		/// </summary>
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder DM1;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected System.Web.UI.WebControls.RadioButtonList MsgAggrMod;
		/// <summary>
		/// Each Fail/Date label pair and its ErrorPriMail/ErrorSecMail placeholder shows the bounce
		/// count and last failure time for one address slot: Pri for index 0, 1 to 5 for the
		/// secondaries.
		/// </summary>
		protected System.Web.UI.WebControls.Label FailPri;
		protected System.Web.UI.WebControls.Label DatePri;
		protected System.Web.UI.WebControls.PlaceHolder ErrorPriMail;
		protected System.Web.UI.WebControls.Label Fail1;
		protected System.Web.UI.WebControls.Label Date1;
		protected System.Web.UI.WebControls.PlaceHolder ErrorSecMail1;
		protected System.Web.UI.WebControls.PlaceHolder ErrorSecMail2;
		protected System.Web.UI.WebControls.Label Date2;
		protected System.Web.UI.WebControls.PlaceHolder ErrorSecMail3;
		protected System.Web.UI.WebControls.Label Date3;
		protected System.Web.UI.WebControls.PlaceHolder ErrorSecMail4;
		protected System.Web.UI.WebControls.Label Date4;
		protected System.Web.UI.WebControls.PlaceHolder ErrorSecMail5;
		protected System.Web.UI.WebControls.Label Date5;
		protected System.Web.UI.WebControls.Label Fail2;
		protected System.Web.UI.WebControls.Label Fail3;
		protected System.Web.UI.WebControls.Label Fail4;
		protected System.Web.UI.WebControls.Label Fail5;
		/// <summary>
		/// Holds the member's full name, set in Page_Load only on the first, non-postback request.
		/// </summary>
		protected string MN;
		protected System.Web.UI.HtmlControls.HtmlInputFile Picture;
		protected System.Web.UI.HtmlControls.HtmlInputFile Signature;
		protected System.Web.UI.WebControls.Button SavePicture;
		protected System.Web.UI.WebControls.Button SaveSignature;
		protected System.Web.UI.WebControls.Image MembersPicture;
		protected System.Web.UI.WebControls.Image MembersSignature;
		protected System.Web.UI.WebControls.PlaceHolder MembersPictureExist;
		protected System.Web.UI.WebControls.PlaceHolder MembersSignatureExist;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder DM2;
		/// <summary>
		/// Turns a member ID into a nested folder path of two-digit segments. The ID is zero-padded
		/// to 12 digits, then cut two characters at a time, so ID 1234 gives "000000001234" and
		/// then "00/00/00/00/12/34/". Any int fits in 12 digits, so the loop always runs six times
		/// for non-negative IDs.
		/// </summary>
		protected string GetFileName(int ID)
		{
			string Fname = ID.ToString("000000000000");
			string dir="";
			while (Fname.Length>0)
			{
				dir += Fname.Substring(0,2) + "/";
				Fname = Fname.Remove(0,2);
			}
			return dir;
		}
		
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			
			// Both markers start hidden and exactly one is switched on below. Red means no ID or
			// email was passed, so the page shows the signed-in user's own settings; Brown means a
			// member was named in the query string.
			Brown.Visible = false;
			Red.Visible = false;

			string Email = Request["email"];
			string ID = Request["ID"];
			if (Email==null & ID==null)
			{
				// Filling Email here sends the own-settings case through the email lookup below.
				// So in this method the last branch runs only if the signed-in user's main address
				// is itself null.
				Email = Global.AuthenticatedUser(this.Context).MainEmailAddress;
				Red.Visible = true;
				
			}
			else
			{
				Brown.Visible = true;
			}
			Belririo.AML.Engine.Member member;
			// Lookup order is ID first, then email, then the signed-in user. Redirect with true
			// ends the response, so a null member never reaches the checks that follow.
			if (ID!=null)
			{
				member = Belririo.AML.Engine.RemoteController.Remote.GetMember(int.Parse(ID));
				if (member==null) Response.Redirect("AuthorizationFailed.aspx",true);
			}
			else if (Email!=null)
			{
				member = Belririo.AML.Engine.RemoteController.Remote.FindMemberByEmail(Email);
				if (member==null) Response.Redirect("AuthorizationFailed.aspx",true);
			}
			else
			{
				Email = Global.AuthenticatedUser(this.Context).MainEmailAddress;
				member = Belririo.AML.Engine.RemoteController.Remote.FindMemberByEmail(Email);
				if (member==null) Response.Redirect("AuthorizationFailed.aspx",true);
			}
			// Only the member themself or the list's Admin may view these settings; anyone else is
			// redirected.
			if (member.Equals(Global.AuthenticatedUser(this.Context)) == false && Global.AuthenticatedUser(this.Context).Equals(Belririo.AML.Engine.RemoteController.Remote.AML.Admin) == false)
				Response.Redirect("AuthorizationFailed.aspx",true);
			DM1.Visible = DM2.Visible = member.ID!=0;
			// The member with ID 0 is labelled "Default Member" with no email in the header.
			if (member.ID==0) 
			{
				Header1.MemberName = "Default Member";
				Header1.MemberEmail = "";
			} 
			else
			{
				Header1.MemberEmail = member.MainEmailAddress;
				Header1.MemberName = member.FullName;
			}
			// Controls are filled only on the first request. On a postback they must keep the
			// values the user typed so Save_Click can read them.
			if (!IsPostBack) 
			{
				PrimaryEmail.Text = member.MainEmailAddress;
				MN = member.FullName;
				// Index 0 holds the primary address and indexes 1 to 5 the secondaries. Each
				// nested check fills one more secondary box only when the array is long enough, so
				// a member with three addresses fills SecondaryEmail1 and SecondaryEmail2 and
				// leaves the rest empty.
				Belririo.AML.Engine.Member.MembersEmailInfo[] mems = member.GetMembersEmails();
				if (mems[0].Failures > 0)
				{
					ErrorPriMail.Visible = true;
					FailPri.Text = mems[0].Failures.ToString();
					DatePri.Text = mems[0].LastFail.ToString();
				}
				if (mems.Length > 1)
				{
					SecondaryEmail1.Text = mems[1].Email;
					if (mems[1].Failures > 0)
					{
						ErrorSecMail1.Visible = true;
						Fail1.Text = mems[1].Failures.ToString();
						Date1.Text = mems[1].LastFail.ToString();
					}
					if (mems.Length > 2)
					{
						SecondaryEmail2.Text = mems[2].Email;
						if (mems[2].Failures > 0)
						{
							ErrorSecMail2.Visible = true;
							Fail2.Text = mems[2].Failures.ToString();
							Date2.Text = mems[2].LastFail.ToString();
						}
						if (mems.Length > 3)
						{
							SecondaryEmail3.Text = mems[3].Email;
							if (mems[3].Failures > 0)
							{
								ErrorSecMail3.Visible = true;
								Fail3.Text = mems[3].Failures.ToString();
								Date3.Text = mems[3].LastFail.ToString();
							}
							if (mems.Length > 4)
							{
								SecondaryEmail4.Text = mems[4].Email;
								if (mems[4].Failures > 0)
								{
									ErrorSecMail4.Visible = true;
									Fail4.Text = mems[4].Failures.ToString();
									Date4.Text = mems[4].LastFail.ToString();
								}
								if (mems.Length > 5)
								{
									SecondaryEmail5.Text = mems[5].Email;
									if (mems[5].Failures > 0)
									{
										ErrorSecMail5.Visible = true;
										Fail5.Text = mems[5].Failures.ToString();
										Date5.Text = mems[5].LastFail.ToString();
									}
								}
							}
						}
					}
				}
				FullName.Text = member.FullName;
				// The same relative path serves both the disk check under the application's photos
				// folder and the image URL. For example, ID 1234 gives "00/00/00/00/12/34/"
				// followed by the Photo value and "_photo.jpg". When the file is absent, its
				// placeholder is hidden.
				string path = GetFileName(member.ID) + member.Photo +"_photo.jpg";
				if (System.IO.File.Exists(Context.Request.PhysicalApplicationPath + @"\" + @"photos" + @"\" + path))
				{
					MembersPicture.ImageUrl = "photos/" + path;
					MembersPictureExist.Visible = true;
				}
				else
					MembersPictureExist.Visible = false;
				// The signature uses the same folder and Photo value with the "_sign.jpg" suffix.
				path = GetFileName(member.ID) + member.Photo +"_sign.jpg";
				if (System.IO.File.Exists(Context.Request.PhysicalApplicationPath + @"\" + @"photos" + @"\" + path))
				{
					MembersSignature.ImageUrl = "photos/" + path;
					MembersSignatureExist.Visible = true;
				}
				else
					MembersSignatureExist.Visible = false;

				// These list indexes must match the order of the MsgAggrMod items in the markup
				// and the reverse mapping in Save_Click.
				switch (member.MessageAggregationMethod)
				{
					case Belririo.AML.Engine.Member.MessageAggregationMethods.ContinuosText	: MsgAggrMod.SelectedIndex = 0;break;
					case Belririo.AML.Engine.Member.MessageAggregationMethods.MIMEMultiPart	:MsgAggrMod.SelectedIndex = 1;break;
					case Belririo.AML.Engine.Member.MessageAggregationMethods.Both		:MsgAggrMod.SelectedIndex = 2;break;
				}
				// Maps each allowed stored value to its position in the AdaptiveFrequency list.
				// Any value not in the table selects index 1, which Save_Click turns back into 2,
				// so saving without changes replaces an unlisted value with 2.
				switch (member.AdaptiveFrequency)
				{
					case 1		:	AdaptiveFrequency.SelectedIndex = 0;break;
					case 2		:	AdaptiveFrequency.SelectedIndex = 1;break;
					case 5		:	AdaptiveFrequency.SelectedIndex = 2;break;
					case 10		:	AdaptiveFrequency.SelectedIndex = 3;break;
					case 20		:	AdaptiveFrequency.SelectedIndex = 4;break;
					case 60		:	AdaptiveFrequency.SelectedIndex = 5;break;
					case 120	:	AdaptiveFrequency.SelectedIndex = 6;break;
					case 360	:	AdaptiveFrequency.SelectedIndex = 7;break;
					case 720	:	AdaptiveFrequency.SelectedIndex = 8;break;
					case 1440	:	AdaptiveFrequency.SelectedIndex = 9;break;
					case 2880	:	AdaptiveFrequency.SelectedIndex = 10;break;
					case 4320	:	AdaptiveFrequency.SelectedIndex = 11;break;
					case 5760	:	AdaptiveFrequency.SelectedIndex = 12;break;
					case 10080	:	AdaptiveFrequency.SelectedIndex = 13;break;
					case 20160	:	AdaptiveFrequency.SelectedIndex = 14;break;
					default		:	AdaptiveFrequency.SelectedIndex = 1;break;

				}

				RequiredSelfModeratedMessages.Checked = member.SelfModerationRequired;
				Succesfull.Text = member.SuccessfulPosts.ToString();

				// The list order is TXT, HTML, Alternative, which differs from the case order
				// written here; Save_Click uses the same index mapping.
				switch (member.SendFormat)
				{
					case Belririo.AML.Engine.Member.SendFormats.Alternative	: SendFormat.SelectedIndex = 2;break;;
					case Belririo.AML.Engine.Member.SendFormats.TXT	: SendFormat.SelectedIndex = 0;break;;
					case Belririo.AML.Engine.Member.SendFormats.HTML	: SendFormat.SelectedIndex = 1;break;;
				}
				// Indexes 0 to 3 stand for Embed, None, Links and Any, and Save_Click maps them
				// back the same way.
				switch (member.SendImageOption)
				{
					case Belririo.AML.Engine.Member.SendImageOptions.Embed : SendImageOption.SelectedIndex = 0;break;
					case Belririo.AML.Engine.Member.SendImageOptions.None	: SendImageOption.SelectedIndex = 1;break;
					case Belririo.AML.Engine.Member.SendImageOptions.Links	: SendImageOption.SelectedIndex = 2;break;
					case Belririo.AML.Engine.Member.SendImageOptions.Any	: SendImageOption.SelectedIndex = 3;break;
				};

			}
		}
		
		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load and Save_Click and ties the help placeholders to
		/// the header's help checkbox. It must run before base.OnInit so the Load handler is in
		/// place when the page raises Load.
		/// </summary>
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
			this.Save.Click += new System.EventHandler(this.Save_Click);
			Help1.BindedCheckbox = Help2.BindedCheckbox = Help3.BindedCheckbox
				= Help4.BindedCheckbox = Help5.BindedCheckbox = Help6.BindedCheckbox
				= Help7.BindedCheckbox = Help8.BindedCheckbox = Help9.BindedCheckbox
				= Conditionalplaceholder2.BindedCheckbox = Conditionalplaceholder1.BindedCheckbox
				= Help99.BindedCheckbox = Header1.HelpBox;;

		}
		#endregion

		/// <summary>
		/// Does nothing when page validation fails (IsValid is false), so no member property
		/// changes. It finds the member again from the request rather than from state saved by
		/// Page_Load.
		/// </summary>
		protected void Save_Click(object sender, System.EventArgs e)
		{
			
			if (IsValid)
			{
				string Email = Request["email"];
				string ID = Request["ID"];
				Belririo.AML.Engine.Member member;
				if (ID!=null)
				{
					member = Belririo.AML.Engine.RemoteController.Remote.GetMember(int.Parse(ID));
					if (member==null) Response.Redirect("AuthorizationFailed.aspx",true);
				}
				else if (Email!=null)
				{
					member = Belririo.AML.Engine.RemoteController.Remote.FindMemberByEmail(Email);
					if (member==null) Response.Redirect("AuthorizationFailed.aspx",true);
				}
				else
				{
					// With no ID or email in the query string, this is the normal path that edits
					// the signed-in user's own settings.
					Email = Global.AuthenticatedUser(this.Context).MainEmailAddress;
					member = Belririo.AML.Engine.RemoteController.Remote.FindMemberByEmail(Email);
					if (member==null) Response.Redirect("AuthorizationFailed.aspx",true);
				}

				// All six boxes are always passed in slot order, primary first. An empty box
				// arrives as an empty string, not null.
				string[] emails = new string[6];
				emails[0] =PrimaryEmail.Text;
				emails[1] = SecondaryEmail1.Text;
				emails[2] = SecondaryEmail2.Text;
				emails[3] = SecondaryEmail3.Text;
				emails[4] = SecondaryEmail4.Text;
				emails[5] = SecondaryEmail5.Text;
				member.SetMembersEmails(emails);

				member.FullName = FullName.Text;
				switch (MsgAggrMod.SelectedIndex)
				{
					case 0	:	member.MessageAggregationMethod = Belririo.AML.Engine.Member.MessageAggregationMethods.ContinuosText;break;
					case 1	:	member.MessageAggregationMethod = Belririo.AML.Engine.Member.MessageAggregationMethods.MIMEMultiPart;break;
					case 2	:	member.MessageAggregationMethod = Belririo.AML.Engine.Member.MessageAggregationMethods.Both;break;
				}
				// Reverses the Page_Load table. A selected index outside 0 to 14 leaves the
				// member's current value unchanged, and the same holds for the other switches
				// here.
				switch (AdaptiveFrequency.SelectedIndex)
				{
					case 0		:	member.AdaptiveFrequency = 1;break;
					case 1		:	member.AdaptiveFrequency = 2;break;
					case 2		:	member.AdaptiveFrequency = 5;break;
					case 3		:	member.AdaptiveFrequency = 10;break;
					case 4		:	member.AdaptiveFrequency = 20;break;
					case 5		:	member.AdaptiveFrequency = 60;break;
					case 6		:	member.AdaptiveFrequency = 120;break;
					case 7		:	member.AdaptiveFrequency = 360;break;
					case 8		:	member.AdaptiveFrequency = 720;break;
					case 9		:	member.AdaptiveFrequency = 1440;break;
					case 10		:	member.AdaptiveFrequency = 2880;break;
					case 11		:	member.AdaptiveFrequency = 4320;break;
					case 12		:	member.AdaptiveFrequency = 5760;break;
					case 13		:	member.AdaptiveFrequency = 10080;break;
					case 14		:	member.AdaptiveFrequency = 20160;break;
				}

				member.SelfModerationRequired = RequiredSelfModeratedMessages.Checked;
				switch (SendFormat.SelectedIndex)
				{
					case 2	: member.SendFormat = Belririo.AML.Engine.Member.SendFormats.Alternative;break;
					case 0	: member.SendFormat = Belririo.AML.Engine.Member.SendFormats.TXT;break;
					case 1	: member.SendFormat = Belririo.AML.Engine.Member.SendFormats.HTML;break;
				}
				switch (SendImageOption.SelectedIndex )
				{
					case 0	: member.SendImageOption = Belririo.AML.Engine.Member.SendImageOptions.Embed;break;
					case 1	: member.SendImageOption = Belririo.AML.Engine.Member.SendImageOptions.None;break;
					case 2	: member.SendImageOption = Belririo.AML.Engine.Member.SendImageOptions.Links;break;
					case 3	: member.SendImageOption = Belririo.AML.Engine.Member.SendImageOptions.Any;break;
				}
			}
		}

		/// <summary>
		/// Empty handler with no body.
		/// </summary>
		private void Help_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}



	}
}
