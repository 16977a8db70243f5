/*
 * Renders another template, named by the template attribute, into the current output, first trying
 * a path beside the owning template's file and then the bare name.
 */
using System;
using System.Collections;
using System.Text;
using Belririo.Logger;

namespace Belririo.AML.Engine.Templates
{
	public class Include : Element
	{
		private string m_strPath;
		private string m_strFileName;

		internal Include()
		{
		}
		internal override void Init()
		{
			base.Init();
			m_strFileName = this["template"];
			// IndexOf returns -1 without a backslash and 0 for a leading one; both build a sibling
			// path, e.g. "footer.xml" under "C:\t\main.xml" gives "C:\t\footer.xml".
			if (m_strFileName.IndexOf('\\') < 1)
			{
				m_strPath = System.IO.Path.GetDirectoryName(this.BelongsTo.FileName)
					+ System.IO.Path.DirectorySeparatorChar + m_strFileName;
			}
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			try
			{
				try
				{
					Template.GetTemplate(m_strPath, false).Process(oContext, oOutput);
				}
				catch
				{
					Template.GetTemplate(m_strFileName).Process(oContext, oOutput);
				}
			}
			catch (Exception e)
			{
				oOutput.Append(" Invalid template for including ");
				Logger.Logger.LogMessage(LogLevel.Warning, "Template: Template including failed: " + e.Message);
				Logger.Logger.LogMessage(LogLevel.Trace, "Template: Template including failed stack: " + e.StackTrace);
			}
		}
	}
}
