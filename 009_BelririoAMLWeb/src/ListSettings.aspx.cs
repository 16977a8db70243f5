/*
 * Code-behind for a page that shows and edits one mailing list's settings through
 * RemoteController.Remote. Page_Load resolves the list from the ID request value: missing means
 * -1, a new list prefilled from list 0, and 0 is the default list itself. On the first request it
 * copies the list's values into the controls, turning each enum into a radio or dropdown index.
 * Save_Click, wired to three buttons, resolves the same ID, creates or loads the list, writes the
 * controls back with the reverse index mappings and redirects. Each enum-to-index table in
 * Page_Load must match its inverse in Save_Click and the item order in the markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belririo.Web.UI.WebControls;
using System.Collections.Generic;
using Belririo.AML.Engine;

namespace Belririo.AML.Web
{
	public class ListSettings : System.Web.UI.Page
	{
		/// <summary>
		/// Holds the list's address; Save_Click assigns it first, and a rejected value stops the
		/// whole save.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox	EmailAddress;
		protected ConditionalPlaceHolder			Help1;
		protected System.Web.UI.WebControls.TextBox	Textbox2;
		protected ConditionalPlaceHolder			Help3;
		protected ConditionalPlaceHolder            Help4;
		protected ConditionalPlaceHolder            Help5;
		protected ConditionalPlaceHolder			Help5b;            
		protected ConditionalPlaceHolder            Help6;
		protected ConditionalPlaceHolder			Help7;
		protected System.Web.UI.WebControls.TextBox Textbox7;
		protected ConditionalPlaceHolder            Help8;
		protected ConditionalPlaceHolder			Help8b;
		protected System.Web.UI.WebControls.TextBox Textbox8;
		protected ConditionalPlaceHolder            Help9;
		protected ConditionalPlaceHolder            Help10;
		protected ConditionalPlaceHolder            Help11;
		protected ConditionalPlaceHolder			Help12;
		protected ConditionalPlaceHolder			Help12b;
		protected ConditionalPlaceHolder			Help13;
		protected ConditionalPlaceHolder			Help14;
		protected ConditionalPlaceHolder			Help15;
		protected ConditionalPlaceHolder			Help15b;
		protected System.Web.UI.WebControls.TextBox Textbox15;
		protected ConditionalPlaceHolder			Help16;
		protected ConditionalPlaceHolder			Help17;
		protected ConditionalPlaceHolder			Help18;
		protected ConditionalPlaceHolder			Help19;
		protected ConditionalPlaceHolder			Help20;
		protected System.Web.UI.WebControls.TextBox Textbox21;
		protected ConditionalPlaceHolder			Help22;
		protected ConditionalPlaceHolder			Help23;
		protected ConditionalPlaceHolder			Help44;
		protected ConditionalPlaceHolder			Help45;
		protected ConditionalPlaceHolder			Help45b;
		protected ConditionalPlaceHolder			Help46;
		protected ConditionalPlaceHolder			Help47;
		protected ConditionalPlaceHolder			Help48;
		protected System.Web.UI.WebControls.TextBox Textbox49;
		protected ConditionalPlaceHolder			Help50;
		protected ConditionalPlaceHolder            Help50b;
		protected ConditionalPlaceHolder			Help51;
		protected ConditionalPlaceHolder			Help52;
		protected System.Web.UI.WebControls.TextBox Textbox53;
		protected ConditionalPlaceHolder			Help54;
		protected System.Web.UI.WebControls.TextBox Textbox54;
		protected ConditionalPlaceHolder			Help55;
		protected System.Web.UI.WebControls.TextBox Textbox55;
		protected ConditionalPlaceHolder			Help56;
		protected System.Web.UI.WebControls.TextBox Textbox56;
		protected ConditionalPlaceHolder			Help57;
		protected System.Web.UI.WebControls.TextBox Textbox57;
		protected ConditionalPlaceHolder			Help58;
		protected System.Web.UI.WebControls.TextBox Textbox58;
		protected ConditionalPlaceHolder			Help59;
		protected System.Web.UI.WebControls.TextBox Textbox59;
		protected ConditionalPlaceHolder			Help60;
		protected System.Web.UI.WebControls.TextBox Textbox60;
		protected ConditionalPlaceHolder            Help61;
		protected System.Web.UI.WebControls.TextBox Textbox61;
		protected ConditionalPlaceHolder            Help62;

		/// <summary>
		/// The fields from here down are read or written by Page_Load and Save_Click, except where
		/// noted as used only for wiring or visibility.
		/// </summary>
		protected System.Web.UI.WebControls.RadioButtonList CanModeratorsChangeSettings;
		protected System.Web.UI.WebControls.CheckBox InsertConfirmationCodes;
		protected System.Web.UI.WebControls.RadioButtonList MessageSource;
		protected System.Web.UI.WebControls.RadioButtonList DefaultCharset;
		protected System.Web.UI.WebControls.RadioButtonList FromField;
		protected System.Web.UI.WebControls.RadioButtonList Signing;
		protected System.Web.UI.WebControls.RadioButtonList Encrypting;
		protected System.Web.UI.WebControls.RadioButtonList SubscriptionMethod;
		/// <summary>
		/// Text boxes for numeric settings: Save_Click parses ApprovalTimeout and MaxMailSize with
		/// System.Convert.ToUInt16, so they accept only 0 to 65535.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox GracePeriod;
		protected System.Web.UI.WebControls.TextBox ApprovalTimeout;
		protected System.Web.UI.WebControls.TextBox SafeExtensionsKB;
		protected System.Web.UI.WebControls.TextBox MaxMailSize;
		protected System.Web.UI.WebControls.Label Label1;
		/// <summary>
		/// Set to the list name when the page first loads with a list, alongside the Name text box.
		/// </summary>
		protected string Ln;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.RadioButtonList Radiobuttonlist3;
		protected System.Web.UI.WebControls.TextBox SafeExtensions;
		protected System.Web.UI.WebControls.RadioButtonList ModerationMode;
		protected System.Web.UI.WebControls.TextBox ModeratedMessages;
		protected System.Web.UI.WebControls.RadioButtonList ModerationAuthenticationRequired;
		
		protected System.Web.UI.WebControls.TextBox Name;
		protected System.Web.UI.WebControls.TextBox ShortDescription;
		protected System.Web.UI.WebControls.TextBox LongDescription;
		
		protected System.Web.UI.WebControls.TextBox Supervisor;

		protected System.Web.UI.WebControls.TextBox POP3Host;
		protected System.Web.UI.WebControls.TextBox POP3User;
		/// <summary>
		/// Left blank on display; an empty value on save means keep the existing password rather
		/// than clear it.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox POP3Pass;

		protected System.Web.UI.WebControls.TextBox ErrorsPOP3Host;
		protected System.Web.UI.WebControls.TextBox ErrorsPOP3User;
		/// <summary>
		/// Unlike POP3Pass, this box is filled with the stored password; an empty value on save
		/// keeps the existing one.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox ErrorsPOP3Pass;


		protected System.Web.UI.WebControls.RadioButtonList ReplyToField;
		protected System.Web.UI.WebControls.TextBox ForbiddenExtensions;
		protected System.Web.UI.WebControls.DropDownList ModeratedMessagesFrom;
		/// <summary>
		/// Page header: gets the list name to display and exposes the HelpBox checkbox that the
		/// help placeholders bind to.
		/// </summary>
		protected Header Header1;
		protected CodePages Charset;
		/// <summary>
		/// Hidden by default and made visible by Save_Click when the list's address is rejected.
		/// </summary>
		protected System.Web.UI.WebControls.PlaceHolder ErrorInEmail;
		protected ConditionalPlaceHolder Help99;
		/// <summary>
		/// Shown for ordinary lists and hidden for the default list (ID 0), which has no name,
		/// descriptions or POP3 mailbox of its own.
		/// </summary>
		protected ConditionalPlaceHolder DL1;
		protected ConditionalPlaceHolder DL2;
		/// <summary>
		/// These five placeholders are hidden on every request in InitializeComponent.
		/// </summary>
		protected ConditionalPlaceHolder Disabled1;
		protected ConditionalPlaceHolder Disabled2;
		protected ConditionalPlaceHolder Disabled3;
		protected ConditionalPlaceHolder Disabled6;
		protected ConditionalPlaceHolder Disabled7;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;		
		/// <summary>
		/// Button1, Button2 and Save all raise Save_Click, so every save button behaves the same.
		/// </summary>
		protected System.Web.UI.WebControls.Button Button1;
		protected ConditionalPlaceHolder Conditionalplaceholder1;
		protected System.Web.UI.WebControls.Button Button2;
		protected ConditionalPlaceHolder Conditionalplaceholder2;
		protected System.Web.UI.WebControls.Button Save;

		/// <summary>
		/// Runs on every request. It resolves the list and sets the header and the DL1/DL2
		/// visibility each time, but fills the form fields only on the first GET.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			string _ID = Request["ID"];

			if (_ID == null)
				_ID = "-1";

			// A non-numeric ID makes int.Parse throw a FormatException, so the page fails rather
			// than guessing a list.
			int listID = int.Parse(_ID);
			
			List list;
			
			// For a new list the form is prefilled from list 0, and the supervisor defaults to the
			// admin's main address.
			if (listID == -1)
			{
				list = RemoteController.Remote.GetList(0);

				Supervisor.Text = RemoteController.Remote.AML.Admin.MainEmailAddress;
			}
			else
				list = RemoteController.Remote.GetList(listID);

			if (listID == 0)
			{
				Header1.ListName = "Default List";
				DL1.Visible = DL2.Visible = false;
			}
			else
			{
				Header1.ListName = list.Email;
				DL1.Visible = DL2.Visible = true;
			}


			// Skipped on postback so the posted values are not overwritten before Save_Click reads
			// them.
			if (!IsPostBack)
			{

				if (list != null)
				{
					EmailAddress.Text = list.Email;
					Name.Text = list.Name;
					Ln = list.Name;
					ShortDescription.Text = list.ShortDescription;
					LongDescription.Text = list.LongDescription;

					// A list without a supervisor shows an empty box; Save_Click treats that as
					// leaving the supervisor unchanged.
					if (list.Supervisor != null)
						Supervisor.Text = list.Supervisor.MainEmailAddress;
					else
						Supervisor.Text = "";

					// Index order is IIS, POP3, UIOnly; unknown values fall to UIOnly (2).
					switch(list.MessageSource)
					{
						case List.MessageSources.IIS : MessageSource.SelectedIndex = 0;
							break;
						case List.MessageSources.POP3                  : MessageSource.SelectedIndex = 1;
							break;
						case List.MessageSources.UIOnly                : MessageSource.SelectedIndex = 2;
							break;
						default                                        : MessageSource.SelectedIndex = 2;
							break;
					}

					InsertConfirmationCodes.Checked =  list.InsertConfirmationCodes;


					POP3Host.Text = list.POP3.Server;
					POP3User.Text = list.POP3.Login;
					// The POP3 password is never echoed back to the browser; see the keep-if-empty
					// logic in Save_Click.
					POP3Pass.Text = "";

					Charset.Charset = list.DefaultCharset;
					
					ErrorsPOP3Host.Text = list.ErrorsPOP3.Server;
					ErrorsPOP3User.Text = list.ErrorsPOP3.Login;
					ErrorsPOP3Pass.Text = list.ErrorsPOP3.Password;

					// Item order here is List, Sender, System, not enum order: Sender maps to 1
					// and List to 0, the same as in Save_Click.
					switch(list.FromField)
					{
						case List.FromFields.Sender : FromField.SelectedIndex = 1;
							break;
						case List.FromFields.List               : FromField.SelectedIndex = 0;
							break;
						case List.FromFields.System             : FromField.SelectedIndex = 2;
							break;
						default                                 : FromField.SelectedIndex = 2;
							break;
					}

                    // Item order is List, NotSet, Sender, so NotSet is the middle item at index 1
                    // and is also the fallback.
                    switch (list.ReplyToField)
                    {
                        case List.ReplyToFields.List: ReplyToField.SelectedIndex = 0;
                            break;
                        case List.ReplyToFields.Sender: ReplyToField.SelectedIndex = 2;
                            break;
                        case List.ReplyToFields.NotSet: ReplyToField.SelectedIndex = 1;
                            break;                       
                        default: ReplyToField.SelectedIndex = 1;
                            break;
                    }

					switch(list.Signing)
					{
						case SigningModes.Never               : Signing.SelectedIndex = 0;
							break;
						case SigningModes.IfSignedBySender    : Signing.SelectedIndex = 1;
							break;
						case SigningModes.IfPossible : Signing.SelectedIndex = 2;
							break;
						case SigningModes.Always : Signing.SelectedIndex = 3;
							break;
						default                                   : Signing.SelectedIndex = 0;
							break;
					}

					switch(list.Encrypting)
					{
						case EncryptingModes.Never               : Encrypting.SelectedIndex = 0;
							break;
						case EncryptingModes.Always            : Encrypting.SelectedIndex = 1;
							break;
						case EncryptingModes.IfPossible : Encrypting.SelectedIndex = 2;
							break;
						default                                         : Encrypting.SelectedIndex = 0;
							break;
					}

					ApprovalTimeout.Text = list.ApprovalTimeout.ToString();
					// Convert here is the project's helper, not System.Convert, which has no
					// ToCSV; StringsFromCSV in Save_Click parses it back.
					SafeExtensions.Text  = Convert.ToCSV(list.SafeExtensions);
					// Bytes are shown in whole kilobytes with integer division, e.g. 5,000,000
					// bytes shows as 4882; saving multiplies back to 4,999,168 bytes.
					MaxMailSize.Text     = (list.MaxMailSize / 1024).ToString();
					ForbiddenExtensions.Text = Convert.ToCSV(list.ForbiddenExtensions);


					// Item order is NotModerated, Moderated, FirstMessages; unknown values fall to
					// FirstMessages.
					switch(list.ModerationMode)
					{
						case List.ModerationModes.Moderated : ModerationMode.SelectedIndex = 1;
							break;
						case List.ModerationModes.NotModerated            : ModerationMode.SelectedIndex = 0;
							break;
						case List.ModerationModes.FirstMessages     : ModerationMode.SelectedIndex = 2;
							break;
						default                                         : ModerationMode.SelectedIndex = 2;
							break;
					}

					ModeratedMessages.Text = list.ModeratedMessages.ToString();


					// This switch has no default, so any other region value leaves the dropdown at
					// its markup default.
					switch(list.ModeratedMessagesRegion)
					{
						case List.ModeratedMessagesRegionModes.List : ModeratedMessagesFrom.SelectedIndex = 0;
							break;
						case List.ModeratedMessagesRegionModes.System  : ModeratedMessagesFrom.SelectedIndex = 1;
							break;
					}

					// Unknown authentication values fall to ResentCode (index 1).
					switch(list.ModerationAuthenticationRequired)
					{
						case AuthenticationMethod.EmailAddress : ModerationAuthenticationRequired.SelectedIndex = 0;
							break;
						case AuthenticationMethod.ResentCode          : ModerationAuthenticationRequired.SelectedIndex = 1;
							break;
						case AuthenticationMethod.SMIMESignature        : ModerationAuthenticationRequired.SelectedIndex = 2;
							break;
						default                                : ModerationAuthenticationRequired.SelectedIndex = 1;
							break;
					}

				}
			}
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load and Click handlers are attached
		/// before those events fire in this request.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Hooks the page's event handlers, binds the help placeholders to the header's HelpBox
		/// checkbox and hides the Disabled placeholders, all on every request.
		/// </summary>
		private void InitializeComponent()
		{
			this.Header1.HelpBox.CheckedChanged += new EventHandler(this.Help_CheckedChanged);
			this.Load += new EventHandler(this.Page_Load);
			this.Save.Click += new EventHandler(this.Save_Click);
			this.Button1.Click += new EventHandler(this.Save_Click);
			this.Button2.Click += new EventHandler(this.Save_Click);
			Help1.BindedCheckbox =
				Help3.BindedCheckbox =
					Help4.BindedCheckbox =
					Help5.BindedCheckbox =
					Help5b.BindedCheckbox =
	            Help6.BindedCheckbox =
	            Help8.BindedCheckbox =
	            Help8b.BindedCheckbox =
	            Help9.BindedCheckbox =
	            Help10.BindedCheckbox =
	            Help11.BindedCheckbox =
	            Help12.BindedCheckbox =
	            Help12b.BindedCheckbox =
	            Help13.BindedCheckbox =
	            Help14.BindedCheckbox =
	            Help15.BindedCheckbox =
	            Help15b.BindedCheckbox =
	            Help16.BindedCheckbox =
	            Help17.BindedCheckbox =
	            Help18.BindedCheckbox =
	            Help19.BindedCheckbox =
	            Help20.BindedCheckbox =
	            Help45.BindedCheckbox =
	            Help45b.BindedCheckbox =
	            Help46.BindedCheckbox =
	            Help47.BindedCheckbox =
	            Help48.BindedCheckbox =
	            Help50.BindedCheckbox =
					Help50b.BindedCheckbox =
						Help51.BindedCheckbox =
							Help52.BindedCheckbox =
								Help99.BindedCheckbox = Header1.HelpBox;
			Disabled1.Visible = Disabled2.Visible = Disabled3.Visible = Disabled6.Visible = Disabled7.Visible = false;

		}

		/// <summary>
		/// Saves the posted form. If the address is rejected, it stops and re-renders with the
		/// error shown; otherwise it copies every control into the list and redirects.
		/// </summary>
		private void Save_Click(object sender, System.EventArgs e)
		{
			bool ok = true;
			// Resolves the list as Page_Load does: a missing ID gives -1, GetList finds no list,
			// and a new one is created below.
			string _ID = Request["id"];

			if (_ID == null)
				_ID = "-1";

			int listID = int.Parse(_ID);

			List list = RemoteController.Remote.GetList(listID);
			
			// A null list means create one with the entered address. A failure in CreateNewList or
			// in the Email setter is caught, and the error placeholder is shown instead.
			if (list == null)
			{
				try
				{
				list = RemoteController.Remote.CreateNewList(EmailAddress.Text);				
				}
				catch
				{
					ok = false;
					ErrorInEmail.Visible = true;
				}
			}
			else
			{
				try
				{
					list.Email = EmailAddress.Text;
				}
				catch
				{
					ok = false;
					ErrorInEmail.Visible = true;
				}
			}

			if (ok)
			{
				// The default list (ID 0) keeps no name or descriptions of its own, so those boxes
				// are ignored for it.
				if (listID != 0)
				{
					list.Name = Name.Text;
					list.ShortDescription = ShortDescription.Text;
					list.LongDescription = LongDescription.Text;
				}

				// If no member has the entered address, including a blank box, SupervisorID is
				// left as it was instead of being cleared.
				Member supervisor = RemoteController.Remote.FindMemberByEmail(Supervisor.Text);
			
				if (supervisor != null)
					list.SupervisorID = supervisor.ID;

					

				int index;

				index = MessageSource.SelectedIndex;
				// In these reverse mappings, a SelectedIndex outside the cases, such as -1 for no
				// selection, matches nothing, so the list keeps its previous value.
				switch(index)
				{
					case 0 : list.MessageSource = List.MessageSources.IIS;
						break;
						
					case 1 : list.MessageSource = List.MessageSources.POP3;
						break;

					case 2 : list.MessageSource = List.MessageSources.UIOnly;
						break;

				}
				
				list.InsertConfirmationCodes = InsertConfirmationCodes.Checked;					

				if (listID != 0)
				{
					string pop3Pass = POP3Pass.Text;

					// An empty password box keeps the stored password; a new list (-1) inherits
					// list 0's POP3 password instead, since it has none yet.
					if (pop3Pass.Length == 0)
					{
						List source = (listID == -1) ? RemoteController.Remote.GetList(0) : list;

						if (source != null && source.POP3.Password != null)
							pop3Pass = source.POP3.Password;
					}

					list.SetPOP3(POP3Host.Text, POP3User.Text, pop3Pass);
				}

				// The structure is edited as a local and then assigned back through the ErrorsPOP3
				// setter, so the change reaches the list through that property.
				Belririo.POP3.Client.POP3Structure errorsPOP3 = list.ErrorsPOP3;
				errorsPOP3.Server = ErrorsPOP3Host.Text;
				errorsPOP3.Login = ErrorsPOP3User.Text;
				if (ErrorsPOP3Pass.Text.Length > 0)
					errorsPOP3.Password = ErrorsPOP3Pass.Text;
				list.ErrorsPOP3 = errorsPOP3;


				index = FromField.SelectedIndex;
				switch(index)
				{
					case 1 : list.FromField = List.FromFields.Sender;
						break;
						
					case 0 : list.FromField = List.FromFields.List;
						break;

					case 2 : list.FromField = List.FromFields.System;
						break;

				}

				index = ReplyToField.SelectedIndex;
				switch (index)
				{

					case 0: list.ReplyToField = List.ReplyToFields.List;
					    break;
                    case 1: list.ReplyToField = List.ReplyToFields.NotSet;
					    break;
                    case 2: list.ReplyToField = List.ReplyToFields.Sender;
					    break;
				}



				index = Signing.SelectedIndex;
				switch(index)
				{
					case 0 : list.Signing = SigningModes.Never;
						break;
						
					case 1 : list.Signing = SigningModes.IfSignedBySender;
						break;

					case 2 : list.Signing = SigningModes.IfPossible;
						break;

					case 3 : list.Signing = SigningModes.Always;
						break;
				}

				index = Encrypting.SelectedIndex;
				switch(index)
				{
					case 0 : list.Encrypting = EncryptingModes.Never;
						break;
						
					case 1 : list.Encrypting = EncryptingModes.Always;
						break;

					case 2 : list.Encrypting = EncryptingModes.IfPossible;
						break;
				}

				// ToUInt16 throws FormatException on non-numeric text and OverflowException above
				// 65535 or below 0, and the exception is not caught here.
				list.ApprovalTimeout = System.Convert.ToUInt16(ApprovalTimeout.Text);
				list.SafeExtensions  = Convert.StringsFromCSV(SafeExtensions.Text);
				// Multiplying kilobytes by 1024 gives bytes, so the most that can be set is 65535
				// × 1024 = 67,107,840 bytes.
				list.MaxMailSize     = System.Convert.ToUInt16(MaxMailSize.Text) * 1024;
				list.ForbiddenExtensions = Convert.StringsFromCSV(ForbiddenExtensions.Text);
				
				index = ModerationMode.SelectedIndex;
				switch(index)
				{
					case 1 : list.ModerationMode = List.ModerationModes.Moderated;
						break;
						
					case 0 : list.ModerationMode = List.ModerationModes.NotModerated;
						break;

					case 2 : list.ModerationMode = List.ModerationModes.FirstMessages;
						break;

				}
				
				// Parsed the same way as ApprovalTimeout, with the same 0 to 65535 range and the
				// same exceptions.
				list.ModeratedMessages = System.Convert.ToUInt16(ModeratedMessages.Text);

				index = ModeratedMessagesFrom.SelectedIndex;
				switch(index)
				{
					case 0 : list.ModeratedMessagesRegion = List.ModeratedMessagesRegionModes.List;
						break;
						
					case 1 : list.ModeratedMessagesRegion = List.ModeratedMessagesRegionModes.System;
						break;
					
				}					
				
				index = ModerationAuthenticationRequired.SelectedIndex;
				switch(index)
				{
					case 0 : list.ModerationAuthenticationRequired = AuthenticationMethod.EmailAddress;
						break;

					case 1 : list.ModerationAuthenticationRequired = AuthenticationMethod.ResentCode;
						break;

					case 2 : list.ModerationAuthenticationRequired = AuthenticationMethod.SMIMESignature;
						break;
				}

				// A new list continues to its subscription settings page; an existing list reloads
				// this page, where the fresh GET refills the form from the saved values.
				if (listID == -1)
					Response.Redirect("ListSubscriptionSettings.aspx?ID=" + list.ID.ToString());
				else
					Response.Redirect("ListSettings.aspx?ID=" + list.ID.ToString());
			}
		}

		/// <summary>
		/// Attached to the header's HelpBox CheckedChanged; it does no work itself, so toggling
		/// help just runs the normal page lifecycle.
		/// </summary>
		private void Help_CheckedChanged(object sender, System.EventArgs e)
		{
		}		
	}
}
