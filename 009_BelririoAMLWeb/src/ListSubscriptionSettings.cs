/*
 * Loads one mailing list's settings from the remote engine into the page's radio lists and check
 * boxes, and writes the chosen values back onto that list object when a save button is clicked.
 * Page_Load reads the list id from the request, fills the header name on every request, and copies
 * enum values into control indexes only on the first request. Save_Click reads the id again,
 * fetches the list or creates one, and turns each selected index back into an enum value. The two
 * methods share no state beyond the controls, so each index mapping in one must agree with the
 * other and with the item order in the page markup.
 */
namespace Belririo.AML.Web
{
	using System;
	using System.Web.UI;
	using Belririo.Web.UI.WebControls;
	using System.Web.UI.WebControls;
	using Belririo.AML.Engine;

	public class ListSubscriptionSettings : Page
	{
		/// <summary>
		/// Its text is used only when Save_Click gets no list for the requested id and has to
		/// create one.
		/// </summary>
		protected TextBox EmailAddress;

		/// <summary>
		/// Of the help placeholders, only the ones named in InitializeComponent get the header's
		/// help box as their BindedCheckbox; the rest, including Help1 to Help20, are not bound
		/// here.
		/// </summary>
		protected ConditionalPlaceHolder Help1;

		protected TextBox Textbox2;

		protected ConditionalPlaceHolder Help3;

		protected ConditionalPlaceHolder Help4;

		protected ConditionalPlaceHolder Help5;

		protected ConditionalPlaceHolder Help5b;

		protected ConditionalPlaceHolder Help6;

		protected ConditionalPlaceHolder Help7;

		protected TextBox Textbox7;

		protected ConditionalPlaceHolder Help8;

		protected ConditionalPlaceHolder Help8b;

		protected TextBox Textbox8;

		protected ConditionalPlaceHolder Help9;

		protected ConditionalPlaceHolder Help10;

		protected ConditionalPlaceHolder Help11;

		protected ConditionalPlaceHolder Help12;

		protected ConditionalPlaceHolder Help12b;

		protected ConditionalPlaceHolder Help13;

		protected ConditionalPlaceHolder Help14;

		protected ConditionalPlaceHolder Help15;

		protected ConditionalPlaceHolder Help15b;

		protected TextBox Textbox15;

		protected ConditionalPlaceHolder Help16;

		protected ConditionalPlaceHolder Help17;

		protected ConditionalPlaceHolder Help18;

		protected ConditionalPlaceHolder Help19;

		protected ConditionalPlaceHolder Help20;

		protected ConditionalPlaceHolder Help20b;

		protected ConditionalPlaceHolder Help21;

		protected TextBox Textbox21;

		protected ConditionalPlaceHolder Help22;

		protected ConditionalPlaceHolder Help23;

		protected ConditionalPlaceHolder Help24;

		protected ConditionalPlaceHolder Help26;

		protected ConditionalPlaceHolder Help27b;

		protected ConditionalPlaceHolder Help28;

		protected ConditionalPlaceHolder Help29;

		protected ConditionalPlaceHolder Help31;

		protected ConditionalPlaceHolder Help32b;

		protected ConditionalPlaceHolder Help33;

		protected ConditionalPlaceHolder Help34;

		protected ConditionalPlaceHolder Help36;

		protected ConditionalPlaceHolder Help37b;

		protected ConditionalPlaceHolder Help38;

		protected ConditionalPlaceHolder Help39;

		protected ConditionalPlaceHolder Help39b;

		protected ConditionalPlaceHolder Help40;

		protected ConditionalPlaceHolder Help41;

		protected ConditionalPlaceHolder Help41b;

		protected ConditionalPlaceHolder Help42;

		protected ConditionalPlaceHolder Help43;

		protected ConditionalPlaceHolder Help44;

		protected ConditionalPlaceHolder Help45;

		protected ConditionalPlaceHolder Help45b;

		protected ConditionalPlaceHolder Help46;

		protected ConditionalPlaceHolder Help47;

		protected ConditionalPlaceHolder Help48;

		protected TextBox Textbox49;

		protected ConditionalPlaceHolder Help50;

		protected ConditionalPlaceHolder Help50b;

		protected ConditionalPlaceHolder Help51;

		protected ConditionalPlaceHolder Help52;

		protected TextBox Textbox53;

		protected ConditionalPlaceHolder Help54;

		protected TextBox Textbox54;

		protected ConditionalPlaceHolder Help55;

		protected TextBox Textbox55;

		protected ConditionalPlaceHolder Help56;

		protected TextBox Textbox56;

		protected ConditionalPlaceHolder Help57;

		protected TextBox Textbox57;

		protected ConditionalPlaceHolder Help58;

		protected TextBox Textbox58;

		protected ConditionalPlaceHolder Help59;

		protected TextBox Textbox59;

		protected ConditionalPlaceHolder Help60;

		protected TextBox Textbox60;

		protected ConditionalPlaceHolder Help61;

		protected TextBox Textbox61;

		protected ConditionalPlaceHolder Help62;

		protected RadioButtonList CanModeratorsChangeSettings;

		protected CheckBox InsertConfirmationCodes;

		protected RadioButtonList MessageSource;

		protected RadioButtonList DefaultCharset;

		protected RadioButtonList FromField;

		protected RadioButtonList Signing;

		protected RadioButtonList Encrypting;

		protected RadioButtonList AllowToSubscribe;

		protected RadioButtonList SubscriptionMethod;

		protected RadioButtonList SubscriptionAuthorizationRequired;

		protected RadioButtonList WelcomeMode;

		protected RadioButtonList ChangeSubscriptionAuthorizationRequired;

		protected RadioButtonList AllowToUnsubscribe;

		protected RadioButtonList UnsubscriptionAuthorizationRequired;

		protected RadioButtonList GoodbyeMode;

		protected TextBox GracePeriod;

		protected TextBox ApprovalTimeout;

		protected TextBox SafeExtensionsKB;

		protected TextBox MaxMailSize;

		protected CheckBox Public;

		protected Label Label1;

		protected RadioButtonList CanReadArchive;

		protected CheckBox ShowSendersEmail;

		protected Label Label2;

		/// <summary>
		/// Copy of the header's list name, set on every request, postbacks included, before the
		/// first-load check in Page_Load.
		/// </summary>
		protected string Ln;

		protected RadioButtonList CanPost;

		protected RadioButtonList Radiobuttonlist3;

		protected RadioButtonList AuthorAuthentication;

		protected TextBox SafeExtensions;

		protected RadioButtonList ModerationMode;

		protected TextBox ModeratedMessages;

		protected RadioButtonList ModerationAuthenticationRequired;

		protected TextBox Name;

		protected TextBox ShortDescription;

		protected TextBox LongDescription;

		/// <summary>
		/// Filled only when the id is -1, with the engine admin's main email address; Save_Click
		/// does not read it back.
		/// </summary>
		protected TextBox Supervisor;

		protected TextBox POP3Host;

		protected TextBox POP3User;

		protected TextBox POP3Pass;

		protected TextBox ErrorsPOP3Host;

		protected TextBox ErrorsPOP3User;

		protected TextBox ErrorsPOP3Pass;

		protected RadioButtonList ReplyToField;

		protected RadioButtonList AllowToChangeSubscription;

		protected RadioButtonList ReportChangesMode;

		protected TextBox ForbiddenExtensions;

		protected RadioButtonList CanAccessSubscribers;

		protected DropDownList ModeratedMessagesFrom;

		/// <summary>
		/// Page_Load sets its ListName, and its HelpBox is the check box bound to the help
		/// placeholders and wired to Help_CheckedChanged.
		/// </summary>
		protected Header Header1;

		protected CodePages Charset;

		protected ConditionalPlaceHolder Help99;

		protected ConditionalPlaceHolder DL1;

		protected ConditionalPlaceHolder DL2;

		/// <summary>
		/// Disabled4 and Disabled5 are hidden in InitializeComponent on every request; the others
		/// keep their markup setting.
		/// </summary>
		protected ConditionalPlaceHolder Disabled1;

		protected ConditionalPlaceHolder Disabled2;

		protected ConditionalPlaceHolder Disabled3;

		protected ConditionalPlaceHolder Disabled4;

		protected ConditionalPlaceHolder Disabled5;

		protected ConditionalPlaceHolder Disabled6;

		protected ConditionalPlaceHolder Disabled7;

		/// <summary>
		/// Button1, Button2 and Save all raise Save_Click, so every save button has the same
		/// effect.
		/// </summary>
		protected Button Button1;

		protected ConditionalPlaceHolder Conditionalplaceholder1;

		protected Button Button2;

		protected ConditionalPlaceHolder Conditionalplaceholder2;

		protected Button Save;

		/// <summary>
		/// Runs on every request, and on a postback it runs before the click handler, so it must
		/// not overwrite what the user picked.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			// A missing id is treated as -1. A value that is not a whole number makes int.Parse
			// throw a FormatException, and the page fails before anything loads.
			string str = base.Request["ID"];
			if (str == null)
			{
				str="-1";
			}
			int num = int.Parse(str);
			List list;
			// For -1 the form is filled from list 0 instead of from a list with that id, and
			// Supervisor is prefilled from the admin settings.
			if (num == -1)
			{
				list=RemoteController.Remote.GetList(0);
				this.Supervisor.Text=RemoteController.Remote.AML.Admin.MainEmailAddress;
			}
			else
			{
				list=RemoteController.Remote.GetList(num);
			}
			// The check uses the requested id, not the loaded list. For example, id 0 shows
			// "Default List", while id -1 loads list 0 but shows its Email. If no list is found
			// for another id, ListName keeps whatever it already had.
			if (num == 0)
			{
				this.Header1.ListName="Default List";
			}
			else if (list != null)
			{
				this.Header1.ListName=list.Email;
			}
			// Assigned outside the IsPostBack check, so Ln stays current on postbacks as well.
			this.Ln=this.Header1.ListName;
			// Load fires before button click events. Filling the controls again on a postback
			// would replace the user's posted choices with the stored values before Save_Click
			// reads them.
			if (!base.IsPostBack)
			{
				// When the engine returns no list, every control keeps its markup default, and
				// those defaults are what a later save stores.
				if (list != null)
				{
					// AllowToCommand to index: Supervisor 0, WithApproval 1, Anybody 2, Moderators 3.
					// Any other value also shows as 3, which Save_Click writes back as Moderators.
					List.AllowToCommand allowToSubscribe=list.AllowToSubscribe;
					switch (allowToSubscribe)
					{
						case List.AllowToCommand.Supervisor:
						{
							this.AllowToSubscribe.SelectedIndex=0;
							break;
						}
						case List.AllowToCommand.WithApproval:
						{
							this.AllowToSubscribe.SelectedIndex=1;
							break;
						}
						case List.AllowToCommand.Anybody:
						{
							this.AllowToSubscribe.SelectedIndex=2;
							break;
						}
						case List.AllowToCommand.Moderators:
						{
							this.AllowToSubscribe.SelectedIndex=3;
							break;
						}
						default:
						{
							this.AllowToSubscribe.SelectedIndex=3;
							break;
						}
					}
					// SMIMESignature shows as 0, ResentCode as 2. EmailAddress and the combined
					// SMIMESignature | EmailAddress both show as 1, as does any unknown value.
					// Save_Click stores index 1 as EmailAddress alone, so a stored
					// SMIMESignature | EmailAddress becomes EmailAddress after a save.
					AuthenticationMethod subscriptionAuthorizationRequired=list.SubscriptionAuthorizationRequired;
					switch (subscriptionAuthorizationRequired)
					{
						case AuthenticationMethod.SMIMESignature:
						{
							this.SubscriptionAuthorizationRequired.SelectedIndex=0;
							break;
						}
						case AuthenticationMethod.EmailAddress:
						case AuthenticationMethod.SMIMESignature | AuthenticationMethod.EmailAddress:
						{
							this.SubscriptionAuthorizationRequired.SelectedIndex=1;
							break;
						}
						case AuthenticationMethod.ResentCode:
						{
							this.SubscriptionAuthorizationRequired.SelectedIndex=2;
							break;
						}
						default:
						{
							this.SubscriptionAuthorizationRequired.SelectedIndex=1;
							break;
						}
					}
					// Always shows as index 0, Never as index 1.
					List.WelcomeModes welcomeModes=list.WelcomeMode;
					if (welcomeModes == List.WelcomeModes.Always)
					{
						this.WelcomeMode.SelectedIndex=0;
					}
					else if (welcomeModes == List.WelcomeModes.Never)
					{
						this.WelcomeMode.SelectedIndex=1;
					}
					else
					{
						// Any other WelcomeModes value also lands on index 0, so a save then
						// stores Always.
						this.WelcomeMode.SelectedIndex=0;
					}
					// Reuses the local variable from the subscribe switch and applies the same
					// four-way mapping, with unknown values on Moderators (3).
					allowToSubscribe=list.AllowToChangeSubscription;
					switch (allowToSubscribe)
					{
						case List.AllowToCommand.Supervisor:
						{
							this.AllowToChangeSubscription.SelectedIndex=0;
							break;
						}
						case List.AllowToCommand.WithApproval:
						{
							this.AllowToChangeSubscription.SelectedIndex=1;
							break;
						}
						case List.AllowToCommand.Anybody:
						{
							this.AllowToChangeSubscription.SelectedIndex=2;
							break;
						}
						case List.AllowToCommand.Moderators:
						{
							this.AllowToChangeSubscription.SelectedIndex=3;
							break;
						}
						default:
						{
							this.AllowToChangeSubscription.SelectedIndex=3;
							break;
						}
					}
					// Same index mapping as the subscription method, including folding
					// SMIMESignature | EmailAddress into index 1.
					subscriptionAuthorizationRequired=list.ChangeSubscriptionAuthorizationRequired;
					switch (subscriptionAuthorizationRequired)
					{
						case AuthenticationMethod.SMIMESignature:
						{
							this.ChangeSubscriptionAuthorizationRequired.SelectedIndex=0;
							break;
						}
						case AuthenticationMethod.EmailAddress:
						case AuthenticationMethod.SMIMESignature | AuthenticationMethod.EmailAddress:
						{
							this.ChangeSubscriptionAuthorizationRequired.SelectedIndex=1;
							break;
						}
						case AuthenticationMethod.ResentCode:
						{
							this.ChangeSubscriptionAuthorizationRequired.SelectedIndex=2;
							break;
						}
						default:
						{
							this.ChangeSubscriptionAuthorizationRequired.SelectedIndex=1;
							break;
						}
					}
					// Always shows as 0, Never as 1.
					List.ReportChangesModes reportChangesModes=list.ReportChangesMode;
					if (reportChangesModes == List.ReportChangesModes.Always)
					{
						this.ReportChangesMode.SelectedIndex=0;
					}
					else if (reportChangesModes == List.ReportChangesModes.Never)
					{
						this.ReportChangesMode.SelectedIndex=1;
					}
					else
					{
						// Any other ReportChangesModes value also shows as 0, so a save stores
						// Always.
						this.ReportChangesMode.SelectedIndex=0;
					}
					// Same AllowToCommand mapping again, this time for unsubscribing.
					allowToSubscribe=list.AllowToUnsubscribe;
					switch (allowToSubscribe)
					{
						case List.AllowToCommand.Supervisor:
						{
							this.AllowToUnsubscribe.SelectedIndex=0;
							break;
						}
						case List.AllowToCommand.WithApproval:
						{
							this.AllowToUnsubscribe.SelectedIndex=1;
							break;
						}
						case List.AllowToCommand.Anybody:
						{
							this.AllowToUnsubscribe.SelectedIndex=2;
							break;
						}
						case List.AllowToCommand.Moderators:
						{
							this.AllowToUnsubscribe.SelectedIndex=3;
							break;
						}
						default:
						{
							this.AllowToUnsubscribe.SelectedIndex=3;
							break;
						}
					}
					// Same mapping as the other two authorization lists. Index 1 again covers
					// EmailAddress, the combined SMIMESignature | EmailAddress flag value, and
					// unknown values.
					subscriptionAuthorizationRequired=list.UnsubscriptionAuthorizationRequired;
					switch (subscriptionAuthorizationRequired)
					{
						case AuthenticationMethod.SMIMESignature:
						{
							this.UnsubscriptionAuthorizationRequired.SelectedIndex=0;
							break;
						}
						case AuthenticationMethod.EmailAddress:
						case AuthenticationMethod.SMIMESignature | AuthenticationMethod.EmailAddress:
						{
							this.UnsubscriptionAuthorizationRequired.SelectedIndex=1;
							break;
						}
						case AuthenticationMethod.ResentCode:
						{
							this.UnsubscriptionAuthorizationRequired.SelectedIndex=2;
							break;
						}
						default:
						{
							this.UnsubscriptionAuthorizationRequired.SelectedIndex=1;
							break;
						}
					}
					// Always shows as 0, Never as 1.
					List.GoodbyeModes goodbyeModes=list.GoodbyeMode;
					if (goodbyeModes == List.GoodbyeModes.Always)
					{
						this.GoodbyeMode.SelectedIndex=0;
					}
					else if (goodbyeModes == List.GoodbyeModes.Never)
					{
						this.GoodbyeMode.SelectedIndex=1;
					}
					else
					{
						// Unknown GoodbyeModes values also show as 0 and are saved as Always.
						this.GoodbyeMode.SelectedIndex=0;
					}
					// A plain bool copy; Save_Click writes the check box straight back.
					this.Public.Checked=list.Public;
					// Admin 0, Moderator 1, Subscriber 2. Every other value, including Anyone and
					// Supervisor, shows as 3, and Save_Click writes index 3 as Anyone. So an
					// archive setting of Supervisor becomes Anyone after a save.
					switch (list.CanReadArchive)
					{
						case ListMembersHierarchy.Admin:
						{
							this.CanReadArchive.SelectedIndex=0;
							break;
						}
						case ListMembersHierarchy.Moderator:
						{
							this.CanReadArchive.SelectedIndex=1;
							break;
						}
						case ListMembersHierarchy.Subscriber:
						{
							this.CanReadArchive.SelectedIndex=2;
							break;
						}
						default:
						{
							this.CanReadArchive.SelectedIndex=3;
							break;
						}
					}
					this.ShowSendersEmail.Checked=list.ShowSendersEmail;
					// Admin 0, Moderator 1, Subscriber 2, Anyone 3, Supervisor 4. Any other value
					// shows as Admin (0), and a save then stores Admin.
					switch (list.CanAccessSubscribers)
					{
						case ListMembersHierarchy.Admin:
						{
							this.CanAccessSubscribers.SelectedIndex=0;
							break;
						}
						case ListMembersHierarchy.Moderator:
						{
							this.CanAccessSubscribers.SelectedIndex=1;
							break;
						}
						case ListMembersHierarchy.Subscriber:
						{
							this.CanAccessSubscribers.SelectedIndex=2;
							break;
						}
						case ListMembersHierarchy.Anyone:
						{
							this.CanAccessSubscribers.SelectedIndex=3;
							break;
						}
						case ListMembersHierarchy.Supervisor:
						{
							this.CanAccessSubscribers.SelectedIndex=4;
							break;
						}
						default:
						{
							this.CanAccessSubscribers.SelectedIndex=0;
							break;
						}
					}
					// Only Admin and Moderator have their own entries. Every other value shows
					// as 2, which Save_Click stores as Subscriber.
					switch (list.CanPost)
					{
						case ListMembersHierarchy.Admin:
						{
							this.CanPost.SelectedIndex=0;
							break;
						}
						case ListMembersHierarchy.Moderator:
						{
							this.CanPost.SelectedIndex=1;
							break;
						}
						default:
						{
							this.CanPost.SelectedIndex=2;
							break;
						}
					}
					// None 0, SMIMESignature 1, EmailAddress 2, ResentCode 3. This order differs
					// from the subscription lists, where SMIMESignature is 0. Unknown values show
					// as SMIMESignature (1).
					subscriptionAuthorizationRequired=list.AuthorAuthentication;
					// Reuses the shared AuthenticationMethod local. Only this list has an entry
					// for None.
					switch (subscriptionAuthorizationRequired)
					{
						case AuthenticationMethod.None:
						{
							this.AuthorAuthentication.SelectedIndex=0;
							break;
						}
						case AuthenticationMethod.SMIMESignature:
						{
							this.AuthorAuthentication.SelectedIndex=1;
							break;
						}
						case AuthenticationMethod.EmailAddress:
						{
							this.AuthorAuthentication.SelectedIndex=2;
							break;
						}
						case AuthenticationMethod.ResentCode:
						{
							this.AuthorAuthentication.SelectedIndex=3;
							break;
						}
						default:
						{
							this.AuthorAuthentication.SelectedIndex=1;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// InitializeComponent runs during Init, before the Load event fires, so Page_Load and the
		/// click handlers are attached in time for this request.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			this.InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Wires the header help box, page load and all three save buttons. The chained assignment
		/// is evaluated right to left, so all 22 listed placeholders, from Help99 out to Help20b,
		/// get the same HelpBox reference.
		/// </summary>
		private void InitializeComponent()
		{
			this.Header1.HelpBox.CheckedChanged+=new EventHandler(this.Help_CheckedChanged);
			base.Load+=new EventHandler(this.Page_Load);
			this.Save.Click+=new EventHandler(this.Save_Click);
			this.Button1.Click+=new EventHandler(this.Save_Click);
			this.Button2.Click+=new EventHandler(this.Save_Click);
			this.Help20b.BindedCheckbox=(this.Help21.BindedCheckbox=(this.Help24.BindedCheckbox=(this.Help26.BindedCheckbox=(this.Help27b.BindedCheckbox=(this.Help28.BindedCheckbox=(this.Help29.BindedCheckbox=(this.Help31.BindedCheckbox=(this.Help32b.BindedCheckbox=(this.Help33.BindedCheckbox=(this.Help34.BindedCheckbox=(this.Help36.BindedCheckbox=(this.Help37b.BindedCheckbox=(this.Help38.BindedCheckbox=(this.Help39.BindedCheckbox=(this.Help39b.BindedCheckbox=(this.Help40.BindedCheckbox=(this.Help41.BindedCheckbox=(this.Help41b.BindedCheckbox=(this.Help42.BindedCheckbox=(this.Help43.BindedCheckbox=(this.Help99.BindedCheckbox=this.Header1.HelpBox)))))))))))))))))))));
			this.Disabled4.Visible=(this.Disabled5.Visible=false);
		}

		/// <summary>
		/// Unlike Page_Load, it does not check IsPostBack. It copies every mapped control back on
		/// each click, whether or not the user changed it.
		/// </summary>
		private void Save_Click(object sender, EventArgs e)
		{
			// Same default of -1 as Page_Load, but here -1 is passed directly to GetList rather
			// than mapped to list 0.
			string id = base.Request["id"];
			if (id == null)
			{
				id="-1";
			}
			// A non-numeric id throws here too, before any list is fetched or created.
			int num = int.Parse(id);
			List list=RemoteController.Remote.GetList(num);
			// When GetList returns null, for example for id -1 if no list has that id, a new list
			// is created from the EmailAddress text, and the settings below go onto that new list.
			if (list == null)
			{
				list=RemoteController.Remote.CreateNewList(this.EmailAddress.Text);
			}
			// Every switch in this method has a default branch that leaves the property unchanged.
			// So a list with no item selected (SelectedIndex -1) keeps its stored value.
			switch (this.AllowToSubscribe.SelectedIndex)
			{
				case 0:
				{
					list.AllowToSubscribe=List.AllowToCommand.Supervisor;
					break;
				}
				case 1:
				{
					list.AllowToSubscribe=List.AllowToCommand.WithApproval;
					break;
				}
				case 2:
				{
					list.AllowToSubscribe=List.AllowToCommand.Anybody;
					break;
				}
				case 3:
				{
					list.AllowToSubscribe=List.AllowToCommand.Moderators;
					break;
				}
				default:
				{
					break;
				}
			}
			// Index 1 stores EmailAddress alone, never the combined SMIMESignature |
			// EmailAddress that Page_Load also shows as 1.
			switch (this.SubscriptionAuthorizationRequired.SelectedIndex)
			{
				case 0:
				{
					list.SubscriptionAuthorizationRequired=AuthenticationMethod.SMIMESignature;
					break;
				}
				case 1:
				{
					list.SubscriptionAuthorizationRequired=AuthenticationMethod.EmailAddress;
					break;
				}
				case 2:
				{
					list.SubscriptionAuthorizationRequired=AuthenticationMethod.ResentCode;
					break;
				}
				default:
				{
					break;
				}
			}
			// Index 0 stores Always and 1 stores Never, matching the display order in Page_Load.
			switch (this.WelcomeMode.SelectedIndex)
			{
				case 0:
				{
					list.WelcomeMode=List.WelcomeModes.Always;
					break;
				}
				case 1:
				{
					list.WelcomeMode=List.WelcomeModes.Never;
					break;
				}
				default:
				{
					break;
				}
			}
			// Same four-way AllowToCommand mapping as AllowToSubscribe, in the same index order
			// Page_Load uses.
			switch (this.AllowToChangeSubscription.SelectedIndex)
			{
				case 0:
				{
					list.AllowToChangeSubscription=List.AllowToCommand.Supervisor;
					break;
				}
				case 1:
				{
					list.AllowToChangeSubscription=List.AllowToCommand.WithApproval;
					break;
				}
				case 2:
				{
					list.AllowToChangeSubscription=List.AllowToCommand.Anybody;
					break;
				}
				case 3:
				{
					list.AllowToChangeSubscription=List.AllowToCommand.Moderators;
					break;
				}
				default:
				{
					break;
				}
			}
			// Same three-way mapping as the subscription list: SMIMESignature 0, EmailAddress 1,
			// ResentCode 2.
			switch (this.ChangeSubscriptionAuthorizationRequired.SelectedIndex)
			{
				case 0:
				{
					list.ChangeSubscriptionAuthorizationRequired=AuthenticationMethod.SMIMESignature;
					break;
				}
				case 1:
				{
					list.ChangeSubscriptionAuthorizationRequired=AuthenticationMethod.EmailAddress;
					break;
				}
				case 2:
				{
					list.ChangeSubscriptionAuthorizationRequired=AuthenticationMethod.ResentCode;
					break;
				}
				default:
				{
					break;
				}
			}
			// Index 0 stores Always and 1 stores Never.
			switch (this.ReportChangesMode.SelectedIndex)
			{
				case 0:
				{
					list.ReportChangesMode=List.ReportChangesModes.Always;
					break;
				}
				case 1:
				{
					list.ReportChangesMode=List.ReportChangesModes.Never;
					break;
				}
				default:
				{
					break;
				}
			}
			// Same AllowToCommand mapping, applied to unsubscribing.
			switch (this.AllowToUnsubscribe.SelectedIndex)
			{
				case 0:
				{
					list.AllowToUnsubscribe=List.AllowToCommand.Supervisor;
					break;
				}
				case 1:
				{
					list.AllowToUnsubscribe=List.AllowToCommand.WithApproval;
					break;
				}
				case 2:
				{
					list.AllowToUnsubscribe=List.AllowToCommand.Anybody;
					break;
				}
				case 3:
				{
					list.AllowToUnsubscribe=List.AllowToCommand.Moderators;
					break;
				}
				default:
				{
					break;
				}
			}
			// Same three-way authentication mapping; index 1 always stores EmailAddress alone.
			switch (this.UnsubscriptionAuthorizationRequired.SelectedIndex)
			{
				case 0:
				{
					list.UnsubscriptionAuthorizationRequired=AuthenticationMethod.SMIMESignature;
					break;
				}
				case 1:
				{
					list.UnsubscriptionAuthorizationRequired=AuthenticationMethod.EmailAddress;
					break;
				}
				case 2:
				{
					list.UnsubscriptionAuthorizationRequired=AuthenticationMethod.ResentCode;
					break;
				}
				default:
				{
					break;
				}
			}
			// Index 0 stores Always and 1 stores Never for the goodbye message.
			switch (this.GoodbyeMode.SelectedIndex)
			{
				case 0:
				{
					list.GoodbyeMode=List.GoodbyeModes.Always;
					break;
				}
				case 1:
				{
					list.GoodbyeMode=List.GoodbyeModes.Never;
					break;
				}
				default:
				{
					break;
				}
			}
			// Copied unconditionally, so an unchecked box always stores false.
			list.Public=this.Public.Checked;
			// Index 3 stores Anyone. Page_Load puts every value other than Admin, Moderator and
			// Subscriber on index 3.
			switch (this.CanReadArchive.SelectedIndex)
			{
				case 0:
				{
					list.CanReadArchive=ListMembersHierarchy.Admin;
					break;
				}
				case 1:
				{
					list.CanReadArchive=ListMembersHierarchy.Moderator;
					break;
				}
				case 2:
				{
					list.CanReadArchive=ListMembersHierarchy.Subscriber;
					break;
				}
				case 3:
				{
					list.CanReadArchive=ListMembersHierarchy.Anyone;
					break;
				}
				default:
				{
					break;
				}
			}
			// Copied unconditionally, like Public.
			list.ShowSendersEmail=this.ShowSendersEmail.Checked;
			// The only list with five entries. Index 4 stores Supervisor, which Page_Load shows on
			// that same index, so all five values survive a load and save.
			switch (this.CanAccessSubscribers.SelectedIndex)
			{
				case 0:
				{
					list.CanAccessSubscribers=ListMembersHierarchy.Admin;
					break;
				}
				case 1:
				{
					list.CanAccessSubscribers=ListMembersHierarchy.Moderator;
					break;
				}
				case 2:
				{
					list.CanAccessSubscribers=ListMembersHierarchy.Subscriber;
					break;
				}
				case 3:
				{
					list.CanAccessSubscribers=ListMembersHierarchy.Anyone;
					break;
				}
				case 4:
				{
					list.CanAccessSubscribers=ListMembersHierarchy.Supervisor;
					break;
				}
				default:
				{
					break;
				}
			}
			// Index 2 stores Subscriber. Page_Load shows every value other than Admin and
			// Moderator as 2.
			switch (this.CanPost.SelectedIndex)
			{
				case 0:
				{
					list.CanPost=ListMembersHierarchy.Admin;
					break;
				}
				case 1:
				{
					list.CanPost=ListMembersHierarchy.Moderator;
					break;
				}
				case 2:
				{
					list.CanPost=ListMembersHierarchy.Subscriber;
					break;
				}
				default:
				{
					break;
				}
			}
			// The index order here starts with None, unlike the other authentication lists,
			// and must match the AuthorAuthentication items in the markup.
			switch (this.AuthorAuthentication.SelectedIndex)
			{
				case 0:
				{
					list.AuthorAuthentication=AuthenticationMethod.None;
					break;
				}
				case 1:
				{
					list.AuthorAuthentication=AuthenticationMethod.SMIMESignature;
					break;
				}
				case 2:
				{
					list.AuthorAuthentication=AuthenticationMethod.EmailAddress;
					break;
				}
				case 3:
				{
					list.AuthorAuthentication=AuthenticationMethod.ResentCode;
					break;
				}
				default:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Attached to HelpBox.CheckedChanged in InitializeComponent. It has no body, so the event
		/// itself changes nothing on this page.
		/// </summary>
		private void Help_CheckedChanged(object sender, EventArgs e)
		{
		}
	}
}
