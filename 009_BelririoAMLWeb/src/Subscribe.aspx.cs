/*
 * Handles a posted subscription form. When the "Send" parameter is "OK" and the "Email" parameter
 * passes Tools.ValidateEmail, Page_Load finds or creates a member for that address. It then
 * subscribes the member to the list named by "NoMailList", if one is found, and passes each of
 * twenty checkbox and list-email parameter pairs to TrySubscribe. The browser is finally
 * redirected to the URL in "DoneOK", or to the one in "DoneError" on failure. Page_Load is
 * attached to the Load event by InitializeComponent, which OnInit calls.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Belririo.AML.Engine;

namespace Belririo.AML.Web
{
	public class Subscribe : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox Email;
		protected System.Web.UI.WebControls.CheckBox List1;
		protected System.Web.UI.WebControls.TextBox List1Email;
		protected System.Web.UI.WebControls.CheckBox List2;
		protected System.Web.UI.WebControls.TextBox List2Email;
		protected System.Web.UI.WebControls.CheckBox List3;
		protected System.Web.UI.WebControls.CheckBox List4;
		protected System.Web.UI.WebControls.TextBox List3Email;
		protected System.Web.UI.WebControls.TextBox List4Email;
		protected System.Web.UI.WebControls.TextBox List5Email;
		protected System.Web.UI.WebControls.Button Submit;
		protected System.Web.UI.WebControls.TextBox DefaultList;
		protected System.Web.UI.WebControls.CheckBox List6;
		protected System.Web.UI.WebControls.TextBox List6Email;
		protected System.Web.UI.WebControls.CheckBox List7;
		protected System.Web.UI.WebControls.TextBox List7Email;
		protected System.Web.UI.WebControls.CheckBox List8;
		protected System.Web.UI.WebControls.TextBox List8Email;
		protected System.Web.UI.WebControls.CheckBox List9;
		protected System.Web.UI.WebControls.TextBox List9Email;
		protected System.Web.UI.WebControls.CheckBox List10;
		protected System.Web.UI.WebControls.TextBox List10Email;
		protected System.Web.UI.WebControls.CheckBox List11;
		protected System.Web.UI.WebControls.TextBox List11Email;
		protected System.Web.UI.WebControls.CheckBox List12;
		protected System.Web.UI.WebControls.TextBox List12Email;
		protected System.Web.UI.WebControls.CheckBox List13;
		protected System.Web.UI.WebControls.TextBox List13Email;
		protected System.Web.UI.WebControls.CheckBox List14;
		protected System.Web.UI.WebControls.TextBox List14Email;
		protected System.Web.UI.WebControls.CheckBox List15;
		protected System.Web.UI.WebControls.TextBox List15Email;
		protected System.Web.UI.WebControls.CheckBox List16;
		protected System.Web.UI.WebControls.TextBox List16Email;
		protected System.Web.UI.WebControls.CheckBox List17;
		protected System.Web.UI.WebControls.TextBox List17Email;
		protected System.Web.UI.WebControls.CheckBox List18;
		protected System.Web.UI.WebControls.TextBox List18Email;
		protected System.Web.UI.WebControls.CheckBox List19;
		protected System.Web.UI.WebControls.TextBox List19Email;
		protected System.Web.UI.WebControls.CheckBox List20;
		protected System.Web.UI.WebControls.TextBox List20Email;
		protected System.Web.UI.WebControls.TextBox DoneOK;
		protected System.Web.UI.WebControls.TextBox DoneError;
		protected System.Web.UI.WebControls.TextBox Send;
		protected System.Web.UI.WebControls.CheckBox List5;

		/// <summary>
		/// The redirect targets come from the request itself, so the posting form must supply the
		/// "DoneOK" and "DoneError" parameters.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Request.Params searches the query string, form fields, cookies and server variables,
			// so these values may come from any of them. The "OK" comparison is exact and
			// case-sensitive.
			if ((Request.Params["Send"] == "OK") && (Tools.ValidateEmail(Request.Params["Email"])))
			{
				// Set only by the catch block. It lets a single redirect decide between the
				// success and error URLs once all subscription attempts are finished.
				bool Errors = false;
				try
				{
					Belririo.AML.Engine.Member M = RemoteController.Remote.FindOrCreateMemberByEmail(Request.Params["Email"]);
					// If the "NoMailList" parameter names no known list, the lookup result is null
					// and this step is skipped without error.
					Belririo.AML.Engine.List NoList = RemoteController.Remote.FindListByEmail(Request.Params["NoMailList"]);
					if (NoList != null)
						M.SubscribeToListWithRules(NoList.ID);

					// Each call pairs list N's email parameter with its checkbox parameter. For
					// example, List3Email=x and List3=On gives TrySubscribe(M, "x", "On"). Numbers
					// 1 to 20 are covered, and any pair absent from the request does nothing.
					TrySubscribe(M, Request.Params["List1Email"], Request.Params["List1"]);
					TrySubscribe(M, Request.Params["List2Email"], Request.Params["List2"]);

					TrySubscribe(M, Request.Params["List3Email"], Request.Params["List3"]);
					TrySubscribe(M, Request.Params["List4Email"], Request.Params["List4"]);
					TrySubscribe(M, Request.Params["List5Email"], Request.Params["List5"]);

					TrySubscribe(M, Request.Params["List6Email"], Request.Params["List6"]);
					TrySubscribe(M, Request.Params["List7Email"], Request.Params["List7"]);
					TrySubscribe(M, Request.Params["List8Email"], Request.Params["List8"]);

					TrySubscribe(M, Request.Params["List9Email"], Request.Params["List9"]);
					TrySubscribe(M, Request.Params["List10Email"], Request.Params["List10"]);

					TrySubscribe(M, Request.Params["List11Email"], Request.Params["List11"]);
					TrySubscribe(M, Request.Params["List12Email"], Request.Params["List12"]);
					TrySubscribe(M, Request.Params["List13Email"], Request.Params["List13"]);
					TrySubscribe(M, Request.Params["List14Email"], Request.Params["List14"]);
					TrySubscribe(M, Request.Params["List15Email"], Request.Params["List15"]);

					TrySubscribe(M, Request.Params["List16Email"], Request.Params["List16"]);
					TrySubscribe(M, Request.Params["List17Email"], Request.Params["List17"]);
					TrySubscribe(M, Request.Params["List18Email"], Request.Params["List18"]);
					TrySubscribe(M, Request.Params["List19Email"], Request.Params["List19"]);
					TrySubscribe(M, Request.Params["List20Email"], Request.Params["List20"]);
				}
				catch (Exception)
				{
					// Any exception from the lookups or subscriptions ends the sequence at that
					// point. Subscriptions already made by earlier calls are not reversed here,
					// and the error case leads to the "DoneError" redirect.
					Errors = true;
				}

				if (!Errors)
					Response.Redirect(Request.Params["DoneOK"]);
				else
					Response.Redirect(Request.Params["DoneError"]);
			}
			else
				Response.Redirect(Request.Params["DoneError"]);
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load handler is wired before the
			// page lifecycle continues to Load.
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Tries to subscribe a user to a list given the list email and the checkbox state.
		/// </summary>
		/// <param name="oMem">Member object</param>
		/// <param name="LE">Requested list email</param>
		/// <param name="LC">Checkbox value</param>
		protected void TrySubscribe(Belririo.AML.Engine.Member oMem, string LE, string LC)
		{
			// A missing checkbox or list-email parameter arrives as null and is ignored, so
			// unchecked or absent lists are skipped.
			if ((LC != null) && (LE != null))
			{
				// This is an exact, case-sensitive match. Any value other than "On", such as "on"
				// or "true", leaves the member unsubscribed from that list.
				if (LC == "On")
				{
					// A list email that matches no list gives null, and that list is skipped
					// without raising an error.
					Belririo.AML.Engine.List oList = RemoteController.Remote.FindListByEmail(LE);
					if (oList != null)
						oMem.SubscribeToListWithRules(oList.ID);
				}
			}
		}
	}
}
