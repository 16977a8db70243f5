/*
 * Makes a PlaceHolder whose visibility follows a linked CheckBox: assigning the checkbox moves the
 * CheckedChanged subscription from the previous one to it and copies its Checked state into
 * Visible.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belririo.Web.UI;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace Belririo.Web.UI.WebControls
{
	/// <summary>
	/// The ConditionalPlaceHolder control will only display content if its bound checkbox is checked.
	/// </summary>
	[ToolboxData("<{0}:ConditionalPlaceHolder runat=server></{0}:ConditionalPlaceHolder>"),
		DefaultProperty("Text")]
	public class ConditionalPlaceHolder : PlaceHolder
	{

		private CheckBox m_oBindedCheckbox;
		[ Category("Appearance"), Bindable(true)] 
		public CheckBox BindedCheckbox 
		{ 
			get 
			{ 
				return m_oBindedCheckbox; 
			} 
			set 
			{ 
				// Unhook the previous checkbox first, so its later changes no longer toggle this
				// control.
				if(m_oBindedCheckbox != null)
				{
					try 
					{
						m_oBindedCheckbox.CheckedChanged -= new EventHandler(CheckboxChanged);
					}
					catch{}
				}
			
				m_oBindedCheckbox = value; 
				try 
				{
					m_oBindedCheckbox.CheckedChanged += new EventHandler(CheckboxChanged);

					// Sync at once, because CheckedChanged only reports later changes, not the
					// current state.
					Visible = m_oBindedCheckbox.Checked;
				}
				catch{}

			} 

		}  

		private void CheckboxChanged(Object sender, EventArgs e)
		{
			Visible = m_oBindedCheckbox.Checked;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render (writer);
		}
	}
}
