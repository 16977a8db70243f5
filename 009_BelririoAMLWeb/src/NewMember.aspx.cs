/*
 * Adds a batch of e-mail addresses, one per line, as members of the list whose number comes in the
 * "id" request value. Page_Load reads that list on every request to fill the header. On postback
 * it finds or creates a member for each non-blank line and attaches it to the list, sending a
 * welcome message when SendWelcome is checked. Addresses that throw stay in the Emails box and are
 * shown with their exception messages in the Errs grid, so a resubmit retries only those.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Belririo.Web.UI;
using Belririo.AML.Engine;

namespace Belririo.AML.Web
{
	public class NewMember : Page
	{
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Result;
		protected Header Header1;
		protected string ListEmail;
		protected string ListName;
		protected string ListShortDescription;
		protected string ListLongDescription;
		protected string ListSupervisor;
		protected TextBox Members;
		protected System.Web.UI.WebControls.Button Save;
		protected string ListCharset;
		protected TextBox L;
		protected string Ln;
		protected System.Web.UI.WebControls.TextBox Emails;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help1;
		protected System.Web.UI.WebControls.CheckBox SendWelcome;
		protected System.Web.UI.WebControls.DataGrid Errs;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Int32.Parse throws when "id" is missing or not a number, so every request, postbacks
			// included, needs a numeric id.
			int listID = Int32.Parse(Request["id"]);
			List L = RemoteController.Remote.GetList(listID);
			Header1.ListName = L.Email;
			this.Ln = Header1.ListName;


			if (IsPostBack) // if NewMember class was called to process datebase update
			{
				string emailsList = Emails.Text;
				// Splitting on '\r' alone leaves the '\n' of each "\r\n" at the start of the next
				// piece, and Trim removes it. For example, "a@x\r\nb@y" splits into "a@x" and
				// "\nb@y", and the second trims to "b@y".
				string[] Ema = emailsList.Split('\r');
				int errCnt = 0;
				Result.Visible = false;
				string newEmaList = "";
				ArrayList tuples = new ArrayList();
				foreach (string em1 in Ema)
				{
					string em = em1.Trim();
					if (em != "")
					{
						try
						{
							Member m = RemoteController.Remote.FindOrCreateMemberByEmail(em);
							m.AttachToList(L.ID, SendWelcome.Checked);
						}
						catch (Belririo.AML.Engine.UniqueException ex)
						{
							errCnt++;
						  newEmaList += em + "\r\n";
							string reason = ex.Message;
							ErrorTuple t = new ErrorTuple();
							t.Email = em;
							t.Reason = reason;
							tuples.Add(t);
						}
						catch (ArgumentException aex)
						{
							errCnt++;
							newEmaList += em + "\r\n";
							string reason = aex.Message;
							ErrorTuple t = new ErrorTuple();
							t.Email = em;
							t.Reason = reason;
							tuples.Add(t);
						}
						catch (Exception ex)
						{
							errCnt++;
							newEmaList += em + "\r\n";
							string reason = ex.Message;
							ErrorTuple t = new ErrorTuple();
							t.Email = em;
							t.Reason = reason;
							tuples.Add(t);
						}
					}
				}
				// Addresses that were added are dropped from the box, so after a partial failure
				// it holds only the failed ones, each ended by "\r\n".
				Emails.Text = newEmaList;
				if (errCnt > 0)
				{
					Result.Visible = true;
					Errs.DataSource = tuples;
					Errs.DataBind();
				}
			}

		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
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
			this.Help1.BindedCheckbox = Header1.HelpBox;
		}
		#endregion

		private void Help_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// One row of the Errs grid: a failed address and the message of the exception it raised.
		/// </summary>
		public class ErrorTuple
		{
			private string pEmail;
			public string Email
			{
				get{ return pEmail; }
				set{ pEmail = value; }
			}
			private string pReason;
			public string Reason
			{
				get{ return pReason; }
				set{ pReason = value; }
			}
		}
	}
}
