namespace Belririo.AML.Web
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Belririo;
	using AML.Engine;

	/// <summary>
	/// Shows the name of an encoding that the host page assigns through Charset.
	/// </summary>
	public class CodePages : System.Web.UI.UserControl
	{
		protected System.Text.Encoding fCharset;
		protected System.Web.UI.WebControls.DropDownList Other;
		protected System.Web.UI.WebControls.RadioButton UTF;
		protected System.Web.UI.WebControls.RadioButton ASCII;
		protected System.Web.UI.WebControls.RadioButton OtherRadio;
		protected System.Web.UI.WebControls.Label CharsetText;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Charset stays null unless the host assigns it before Load. When it is null, the
			// label keeps its markup text.
			if(this.fCharset != null)
				this.CharsetText.Text = this.fCharset.BodyName;
		}

		/// <summary>
		/// Plain accessor. The label is filled from this value only in Page_Load, so it must be set
		/// before the control loads.
		/// </summary>
		public System.Text.Encoding Charset
		{
			get{return this.fCharset;}
            
			set{this.fCharset = value;}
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

		}
		#endregion
	}
}
