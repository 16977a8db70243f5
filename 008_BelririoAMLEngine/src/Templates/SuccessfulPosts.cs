using System.Collections;
using System.Text;
using System.Web;
using Belririo.AML.Engine;

namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// Writes the number of successful posts of the grouping's recipient.
	/// </summary>
	public class SuccessfulPosts : Element
	{
		internal SuccessfulPosts()
		{
		}
		/// <summary>
		/// Process
		/// <newpara>This method process template elements and output its output to specified output</newpara>
		/// </summary>
		/// <param name="oContext">Input dynamic parameters: used this[] method to access values</param>
		/// <param name="oOutput">Output</param>
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Grouping"] ==  null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			// Encoded for HTML whatever the output's destination.
			oOutput.Append(HttpUtility.HtmlEncode((oContext["Grouping"] as Grouping).Recipient.SuccessfulPosts.ToString()));
		}
	}
}
