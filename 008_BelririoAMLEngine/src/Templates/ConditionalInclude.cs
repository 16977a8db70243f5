/*
 * Renders another template inside the current output, but only when the context holds a value
 * under the key named by the use attribute. Init resolves the source attribute against the
 * template folder once and marks the element valid. Process then looks up the template by that
 * path and the context value's string form, and renders it with the same context and output.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Text;
using Belririo.Logger;

namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// Processes the another template if the specified parameter in context is not empty
	/// </summary>
	public class ConditionalInclude : Element
	{
		private string m_strSource = null;
		private string m_strObjectToUse = null;
		private bool m_bValid = false;

		internal ConditionalInclude()
		{
		}
		internal override void Init()
		{
			base.Init();
			m_bValid = false;
			if (Tools.IsEmpty(this["source"]) || Tools.IsEmpty(this["use"]))
			{
				return;
			}
			// GetFullPath collapses segments such as "..", so a source of "../x.xml" resolves
			// above the folder, fails the prefix test and throws.
			m_strSource = Path.GetFullPath(Path.Combine(Template.TemplateFolder, this["source"]));
			if (!m_strSource.StartsWith(Template.TemplateFolder))
			{
				throw new SecurityException("Template: Possible attack!! The requested ZML file with templates points out from the templates folder! The template folder: " + Template.TemplateFolder + ", the requested file: " + this["source"] + ", location of the template: " + m_strSource);
			}
			m_strObjectToUse = this["use"];
			m_bValid = true;
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (!m_bValid || oContext[m_strObjectToUse] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			Template oTheTemplate = Template.GetTemplate(m_strSource, oContext[m_strObjectToUse].ToString());
			if (oTheTemplate == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			oTheTemplate.Process(oContext, oOutput);
		}
	}
}
