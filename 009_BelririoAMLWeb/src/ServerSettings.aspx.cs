/*
 * Lets the server administrator view and change the server-wide settings held in
 * RemoteController.Remote.AML. Page_Load and Save_Click both compare the authenticated member with
 * the configured admin and redirect anyone else. On the first request Page_Load copies each
 * setting into its control and turns enum values into list positions. On postback the controls
 * keep the user's edits, and Save_Click writes every value back, turning positions into enum
 * values by the inverse rules. Both paths call LicenceKeyUpdate to show the licence limits and
 * usage.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Belririo;
using Belririo.Security;
using Belririo.Security.Cryptography;
using Belririo.Web.UI;
using Belririo.AML.Engine;
using Belririo.LicenceManager;

namespace Belririo.AML.Web
{
	public class ServerSettings : Page
	{
		protected Header			Header1;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder HelpHeader;

		protected TextBox			DisplayEmailName;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help0;

		protected TextBox			MainEmailAddress;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help1;

		protected TextBox			PrivateKeyPath;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help2;

		protected RadioButtonList	SigningOutgoingMessages;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help5;

		protected TextBox			WebPorts;
		protected TextBox			WebPortsHTTPS;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help7;

		protected TextBox			WebRootDir;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help8;

		protected TextBox			WebURLRoot;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help9;

		protected CheckBox			UseIISSMTP;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help10;

		protected TextBox			SMTPPickupDir;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help11;

		protected TextBox			SMTPErrorDir;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help12;

		protected TextBox			SMTPIPToUse;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help13;

		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Advanced0;

		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help14;

		protected RadioButtonList	DisplayedLists;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help16;

		protected TextBox			HostName;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help_1;

		protected System.Web.UI.WebControls.Button Save;

		/// <summary>
		/// Maps a backup-day value to its position in BackupDay: Daily is 1, Monday to Sunday are 2
		/// to 8, and any other value, such as Never, is 0. SetBackupDays reverses this, so
		/// Wednesday shows as 4 and saves back as Wednesday, while an unlisted value shows as 0 and
		/// saves as Never.
		/// </summary>
		protected int				GetBackupDayIndex(  Belririo.AML.Engine.AML.BackupDays BD)
		{
			switch(BD)
			{
				case Belririo.AML.Engine.AML.BackupDays.Daily: return 1;
				case Belririo.AML.Engine.AML.BackupDays.Monday: return 2;
				case Belririo.AML.Engine.AML.BackupDays.Tuesday: return 3;
				case Belririo.AML.Engine.AML.BackupDays.Wednesday: return 4;
				case Belririo.AML.Engine.AML.BackupDays.Thursday: return 5;
				case Belririo.AML.Engine.AML.BackupDays.Friday: return 6;
				case Belririo.AML.Engine.AML.BackupDays.Saturday: return 7;
				case Belririo.AML.Engine.AML.BackupDays.Sunday: return 8;
				default: return 0; 
			}
		}
		/// <summary>
		/// Applies the same mapping as GetBackupDayIndex, but reads the stored backup-day selection
		/// itself.
		/// </summary>
		protected int GetBackupDay()
		{
			switch(RemoteController.Remote.AML.BackupDaysSelection)
			{
				case Belririo.AML.Engine.AML.BackupDays.Daily: return 1;
				case Belririo.AML.Engine.AML.BackupDays.Monday: return 2;
				case Belririo.AML.Engine.AML.BackupDays.Tuesday: return 3;
				case Belririo.AML.Engine.AML.BackupDays.Wednesday: return 4;
				case Belririo.AML.Engine.AML.BackupDays.Thursday: return 5;
				case Belririo.AML.Engine.AML.BackupDays.Friday: return 6;
				case Belririo.AML.Engine.AML.BackupDays.Saturday: return 7;
				case Belririo.AML.Engine.AML.BackupDays.Sunday: return 8;
				default: return 0; 
			}
		}
		/// <summary>
		/// The stored backup time is itself a BackupTime list position: Page_Load selects it as an
		/// index, and Save_Click stores SelectedIndex back.
		/// </summary>
		protected int GetBackupTime()
		{
			return RemoteController.Remote.AML.BackupTimeSelection;
		}

		protected RadioButtonList	AllowRemeberLogin;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help15;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Redirect with endResponse true ends the request, so a non-admin gets none of the
			// settings below. Save_Click repeats this check before it writes anything.
			Member administrator = Global.AuthenticatedUser(Context);
			if(administrator.ID != RemoteController.Remote.AML.Admin.ID)
			{
				Response.Redirect("AuthorizationFailed.aspx", true);
				return;
			}
			// Controls are filled only on the first request. On postback they keep the posted
			// values that Save_Click reads, and refilling them here would overwrite those values
			// first.
			if (! Page.IsPostBack)
			{
				MainEmailAddress.Text	= RemoteController.Remote.AML.MailFromAddress;
				HostName.Text			= RemoteController.Remote.AML.HostName;
				DisplayEmailName.Text	= RemoteController.Remote.AML.DisplayEmailName;
				POP3Server.Text			= RemoteController.Remote.AML.POP3Server;
				POP3User.Text			= RemoteController.Remote.AML.POP3User;
				// A password-mode TextBox does not render its Text, so the stored password goes
				// into the value attribute to appear in the box.
				POP3Password.TextMode	= TextBoxMode.Password;
				POP3Password.Attributes["value"]	= RemoteController.Remote.AML.POP3Password;
				Version.Text			= RemoteController.Remote.AML.Version;
				// Besides returning the key, LicenceKeyUpdate sets the registered, unregistered
				// and limit labels.
				License.Text			= LicenceKeyUpdate();

				AffCode.Text			= RemoteController.Remote.AML.AffiliationCode;

				// All four key status placeholders are hidden first, so exactly one of each
				// OK/error pair ends up visible.
				this.PrivateKeyOK.Visible = false;
				this.PrivateKeyErr.Visible = false;
				this.SLLKeyOk.Visible = false;
				this.SLLKeyErr.Visible = false;
				if(RemoteController.Remote.AML.IsSigningKeyOK)
				{
					this.PrivateKeyOK.Visible = true;
				}
				else
				{
					this.PrivateKeyErr.Visible = true;
				}
				if(RemoteController.Remote.AML.IsSSLKeyOK)
				{
					this.SLLKeyOk.Visible = true;
				}
				else
				{
					this.SLLKeyErr.Visible = true;
				}

				// Only Always selects the first option. Any other signing mode shows as the second
				// option, which Save_Click stores as Never.
				Belririo.AML.Engine.SigningModes SMO = RemoteController.Remote.AML.SigningMode;
				if(SMO == Belririo.AML.Engine.SigningModes.Always)
				{
					this.SigningOutgoingMessages.SelectedIndex = 0;
				}
				else
				{
					this.SigningOutgoingMessages.SelectedIndex = 1;
				}

				// Position 2 is Always, 1 is IfPossible and 0 is any other mode, matching the
				// switch in Save_Click.
				switch(RemoteController.Remote.AML.EncryptingMode)
				{
					case Belririo.AML.Engine.EncryptingModes.Always:
						this.EncryptOutgoingMessages.SelectedIndex = 2;
						break;
					case Belririo.AML.Engine.EncryptingModes.IfPossible:
						this.EncryptOutgoingMessages.SelectedIndex = 1;
						break;
					default:
						this.EncryptOutgoingMessages.SelectedIndex = 0;
						break;
				}

				this.DirectAccess.Checked = RemoteController.Remote.AML.DirectAccessFromInternet;
				// Port lists are shown as comma-separated text and parsed back with IntsFromCSV on
				// save.
				this.WebPorts.Text = Convert.ToCSV(RemoteController.Remote.AML.WebServerPorts);
				this.WebPortsHTTPS.Text = Convert.ToCSV(RemoteController.Remote.AML.WebServerSSLPorts);
				this.WebRootDir.Text = RemoteController.Remote.AML.WebRootDirectory;
				this.UseIISWeb.Checked = RemoteController.Remote.AML.UseIIS;
				this.WebURLRoot.Text = RemoteController.Remote.AML.WebServerURL;

				this.UseIISSMTP.Checked = RemoteController.Remote.AML.UseIISSMTP;
				this.SMTPPickupDir.Text = RemoteController.Remote.AML.IISSMTPFolder;
				this.SMTPErrorDir.Text = RemoteController.Remote.AML.IISSMTPErrorFolder;
				// A null outgoing address shows as an empty box, and Save_Click turns an empty box
				// back into null.
				this.SMTPIPToUse.Text = RemoteController.Remote.AML.SMTPOutgoingIP == null ? "" : RemoteController.Remote.AML.SMTPOutgoingIP.ToString();
				this.BackupDay.SelectedIndex = GetBackupDayIndex(RemoteController.Remote.AML.BackupDaysSelection);
				this.BackupTime.SelectedIndex = RemoteController.Remote.AML.BackupTimeSelection;
				this.BackupDir.Text = RemoteController.Remote.AML.BackupDirectory;
				this.TrustedCertificates.Text = "";
				// Each trusted certificate becomes one line, "name (serial)". The name is the
				// subject CN when present and GetName otherwise. Save_Click never reads this box.
				foreach(X509Certificate Cert in (ArrayList) RemoteController.Remote.AML.CertificateStorage.GetAllTrustedCertificates())
				{
					Hashtable SJ = Cert.GetSubjectInHash();
					string CN = Tools.IsEmpty((string) SJ["CN"]) == true ? Cert.GetName() : (string) SJ["CN"];
					this.TrustedCertificates.Text = TrustedCertificates.Text + CN + " (" + Cert.GetSerialNumberString() + ")" + "\r\n";
				}

				// A state outside these three leaves AllowRemeberLogin at whatever selection the
				// markup gives it.
				switch(RemoteController.Remote.AML.RememberLoginState)
				{
					case Belririo.AML.Engine.AML.RememberLoginStates.RememberEmail:
						this.AllowRemeberLogin.SelectedIndex = 0;
						break;
					case Belririo.AML.Engine.AML.RememberLoginStates.RememberEmailAndPassword:
						this.AllowRemeberLogin.SelectedIndex = 1;
						break;
					case Belririo.AML.Engine.AML.RememberLoginStates.DoNotAllow:
						this.AllowRemeberLogin.SelectedIndex = 2;
						break;
				}
				// Position 0 stands for false and 1 for true, the same as in Save_Click.
				this.DisplayedLists.SelectedIndex = 0;
				if(RemoteController.Remote.AML.DisplayAllListsOnMebersSubscriptionPage == true)
				{
					this.DisplayedLists.SelectedIndex = 1;
				}
			}
		}

		/// <summary>
		/// The Load handler is attached before base.OnInit runs, so Page_Load is in place when the
		/// Load event fires.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			this.Load += new System.EventHandler(this.Page_Load);
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// The chained assignment binds each Help placeholder named here to the header's help
		/// checkbox, so they all depend on that single checkbox.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Header1.HelpBox.CheckedChanged += new System.EventHandler(this.Help_CheckedChanged);
			this.Save.Click += new System.EventHandler(this.Save_Click);
			this.Help0.BindedCheckbox = this.Help1.BindedCheckbox = this.Help2.BindedCheckbox = this.Help3.BindedCheckbox =
			this.Help4.BindedCheckbox = this.Help5.BindedCheckbox = this.Help6.BindedCheckbox = this.Help7.BindedCheckbox =
			this.Help8.BindedCheckbox = this.Help9.BindedCheckbox = this.Help10.BindedCheckbox = this.Help11.BindedCheckbox =
			this.Help12.BindedCheckbox = this.Help13.BindedCheckbox = this.Help14.BindedCheckbox = this.Help15.BindedCheckbox =
			this.Help16.BindedCheckbox = this.Help_1.BindedCheckbox = this.Help99.BindedCheckbox = this.Help_1.BindedCheckbox =
			this.Help_100.BindedCheckbox = this.Help_97.BindedCheckbox = this.Help_98.BindedCheckbox = this.Help_99.BindedCheckbox = 
			this.Help30.BindedCheckbox = this.Help31.BindedCheckbox = this.Help40.BindedCheckbox = this.Header1.HelpBox;
		}
		protected RadioButtonList	EncryptOutgoingMessages;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help3;

		protected CheckBox	DirectAccess;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help4;

		protected PlaceHolder	Disabled1;

		protected CheckBox	UseIISWeb;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help6;

		protected TextBox		TrustedCertificates;

		protected Label	Version;

		protected TextBox		BackupDir;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help30;

		protected DropDownList		BackupDay;

		protected DropDownList		BackupTime;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help31;

		protected TextBox AffCode;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help40;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help99;

		/// <summary>
		/// Turns a BackupDay position back into a backup-day value: 1 is Daily, 2 to 8 are Monday
		/// to Sunday, and 0 or any other position, including -1, is Never.
		/// </summary>
		protected Belririo.AML.Engine.AML.BackupDays SetBackupDays(int SL)
		{
			switch(SL)
			{
				default: return Belririo.AML.Engine.AML.BackupDays.Never;
				case 1: return Belririo.AML.Engine.AML.BackupDays.Daily;
				case 2: return Belririo.AML.Engine.AML.BackupDays.Monday;
				case 3: return Belririo.AML.Engine.AML.BackupDays.Tuesday;
				case 4: return Belririo.AML.Engine.AML.BackupDays.Wednesday;
				case 5: return Belririo.AML.Engine.AML.BackupDays.Thursday;
				case 6: return Belririo.AML.Engine.AML.BackupDays.Friday;
				case 7: return Belririo.AML.Engine.AML.BackupDays.Saturday;
				case 8: return Belririo.AML.Engine.AML.BackupDays.Sunday;
			}
		}

		/// <summary>
		/// Shows the licence state and returns the key to display. With no licence it shows
		/// Unregistered and returns an empty string. Otherwise it marks each limit the current
		/// counts break in red, shows LicenseExceeded, and writes each limit with its usage. For
		/// example, a limit of 10 lists with 3 in use reads "10 (3 used) ".
		/// </summary>
		private string LicenceKeyUpdate()
		{
			AMLLicenceManager lm = RemoteController.Remote.AML.License;
			if(lm == null)
			{
				this.Unregistered.Visible = true;
				this.Registered.Visible = false;
				return "";
			}
			else
			{
				this.Unregistered.Visible = false;
				this.Registered.Visible = true;
				// LicenseExceeded is hidden before the two tests, so it shows only when at least
				// one limit fails on this call.
				this.LicenseExceeded.Visible = false;
				if(lm.testNumberOfLists(RemoteController.Remote.AML.NumOfLists) == false)
				{
					this.ListsNum.ForeColor = Color.Red;
					this.LicenseExceeded.Visible = true;
				}
				if(lm.testNumberOfMembers(RemoteController.Remote.AML.NumOfMembers) == false)
				{
					this.MembersNum.ForeColor = Color.Red;
					this.LicenseExceeded.Visible = true;
				}
				this.ListsNum.Text = lm.Lists + " (" + RemoteController.Remote.AML.NumOfLists + " used) ";
				this.MembersNum.Text = lm.Members + " (" + RemoteController.Remote.AML.NumOfMembers + " used) ";
				return lm.Key;
			}
		}

		private void Save_Click(object sender, System.EventArgs e)
		{
			Member administrator = Global.AuthenticatedUser(Context);
			if(administrator.ID != RemoteController.Remote.AML.Admin.ID)
			{
				Response.Redirect("AuthorizationFailed.aspx", true);
				return;
			}
			System.Net.IPAddress OutgoingIP = null;
			if(Tools.IsEmpty(this.SMTPIPToUse.Text) == false && System.Net.IPAddress.TryParse(this.SMTPIPToUse.Text, out OutgoingIP) == false)
				return;
			RemoteController.Remote.AML.MailFromAddress				= this.MainEmailAddress.Text;
			RemoteController.Remote.AML.DisplayEmailName			= this.DisplayEmailName.Text;
			// A key rejected with InvalidLicenceKeyException is ignored, so the other settings are
			// still saved. LicenceKeyUpdate then refreshes the licence labels, but its returned
			// key is not written back into the License box.
			try
			{
				RemoteController.Remote.AML.SetLicense(License.Text);
			}
			catch(InvalidLicenceKeyException)
			{}
			LicenceKeyUpdate();
			RemoteController.Remote.AML.AffiliationCode			= this.AffCode.Text;
			RemoteController.Remote.AML.POP3Server				= this.POP3Server.Text;
			RemoteController.Remote.AML.POP3User				= this.POP3User.Text;
			// An empty password box leaves the stored POP3 password unchanged.
			if(POP3Password.Text != "")
			{
				RemoteController.Remote.AML.POP3Password			= this.POP3Password.Text;
			}

			// Positions go through the inverse of the mappings Page_Load used; for example,
			// BackupDay position 4 becomes Wednesday.
			RemoteController.Remote.AML.BackupDaysSelection		= SetBackupDays(this.BackupDay.SelectedIndex);
			RemoteController.Remote.AML.BackupTimeSelection		= this.BackupTime.SelectedIndex;
			RemoteController.Remote.AML.BackupDirectory			= BackupDir.Text;
			RemoteController.Remote.AML.HostName				= HostName.Text;

			// Position 0 is Always. Any other position, including -1 when nothing is selected,
			// stores Never, and the encryption switch below likewise sends -1 to Never.
			int SelIndex = SigningOutgoingMessages.SelectedIndex;
			if(SelIndex == 0)
			{
				RemoteController.Remote.AML.SigningMode = Belririo.AML.Engine.SigningModes.Always;
			}
			else
			{
				RemoteController.Remote.AML.SigningMode = Belririo.AML.Engine.SigningModes.Never;
			}

			switch(this.EncryptOutgoingMessages.SelectedIndex)
			{
				case 2:
					RemoteController.Remote.AML.EncryptingMode = Belririo.AML.Engine.EncryptingModes.Always;
					break;
				case 1:
					RemoteController.Remote.AML.EncryptingMode = Belririo.AML.Engine.EncryptingModes.IfPossible;
					break;
				default:
					RemoteController.Remote.AML.EncryptingMode = Belririo.AML.Engine.EncryptingModes.Never;
					break;
			}
			RemoteController.Remote.AML.DirectAccessFromInternet = this.DirectAccess.Checked;
			RemoteController.Remote.AML.WebServerPorts = Convert.IntsFromCSV(this.WebPorts.Text);
			RemoteController.Remote.AML.WebServerSSLPorts = Convert.IntsFromCSV(this.WebPortsHTTPS.Text);
			RemoteController.Remote.AML.WebRootDirectory = this.WebRootDir.Text;
			RemoteController.Remote.AML.UseIIS = this.UseIISWeb.Checked;
			RemoteController.Remote.AML.WebServerURL = WebURLRoot.Text;
			RemoteController.Remote.AML.UseIISSMTP = this.UseIISSMTP.Checked;
			RemoteController.Remote.AML.IISSMTPFolder = this.SMTPPickupDir.Text;
			RemoteController.Remote.AML.IISSMTPErrorFolder = this.SMTPErrorDir.Text;
			RemoteController.Remote.AML.SMTPOutgoingIP = OutgoingIP;

			// With no option selected (-1), the stored login state is left as it was, and the same
			// holds for the DisplayedLists switch below.
			switch(this.AllowRemeberLogin.SelectedIndex)
			{
				case 0:
					RemoteController.Remote.AML.RememberLoginState = Belririo.AML.Engine.AML.RememberLoginStates.RememberEmail;
					break;
				case 1:
					RemoteController.Remote.AML.RememberLoginState = Belririo.AML.Engine.AML.RememberLoginStates.RememberEmailAndPassword;
					break;
				case 2:
					RemoteController.Remote.AML.RememberLoginState = Belririo.AML.Engine.AML.RememberLoginStates.DoNotAllow;
					break;
			}

			switch(this.DisplayedLists.SelectedIndex)
			{
				case 0:
					RemoteController.Remote.AML.DisplayAllListsOnMebersSubscriptionPage = false;
					break;
				case 1:
					RemoteController.Remote.AML.DisplayAllListsOnMebersSubscriptionPage = true;
					break;
			}

		 } 

		private void Help_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		protected TextBox POP3Server;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder1;

		protected TextBox POP3User;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder2;

		protected TextBox POP3Password;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder3;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help17;
		protected TextBox Textbox1;
		protected System.Web.UI.WebControls.PlaceHolder Disabled2;
		protected System.Web.UI.WebControls.PlaceHolder Disabled3;
		protected System.Web.UI.WebControls.PlaceHolder Disabled4;


		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help_100;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help_97;
		protected System.Web.UI.WebControls.PlaceHolder PrivateKeyOK;
		protected System.Web.UI.WebControls.PlaceHolder PrivateKeyErr;
		protected System.Web.UI.WebControls.PlaceHolder SLLKeyOk;
		protected System.Web.UI.WebControls.PlaceHolder SLLKeyErr;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help_98;
		protected System.Web.UI.WebControls.Label LicenseText;
		protected System.Web.UI.WebControls.Label MembersNum;
		protected System.Web.UI.WebControls.Label ListsNum;
		protected System.Web.UI.WebControls.Label LicenseExceeded;
		/// <summary>
		/// LicenceKeyUpdate toggles Unregistered and Registered so that exactly one of them is
		/// visible.
		/// </summary>
		protected System.Web.UI.WebControls.Label Unregistered;
		protected System.Web.UI.WebControls.PlaceHolder Registered;
		/// <summary>
		/// Holds the licence key: it is filled from LicenceKeyUpdate on the first load and passed
		/// to SetLicense on save.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox License;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help_99;
  }
}
