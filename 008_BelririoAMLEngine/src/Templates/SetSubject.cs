/*
 * Stores a subject string in the context under "Subject" instead of writing to the output, using
 * the rendered sub-elements or else the value attribute.
 */
using System.Collections;
using System.Text;

namespace Belririo.AML.Engine.Templates
{
	public class SetSubject : Element
	{
		internal SetSubject()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (SubElements.Count > 0)
			{
				// Sub-elements render into a separate builder, so none of their text reaches the
				// main output.
				StringBuilder oValueOutput = new StringBuilder();
				this.SubElements.ProcessElements(oContext, oValueOutput);
				oContext["Subject"] = oValueOutput.ToString();
			}
			else
			{
				// Without sub-elements the subject is the value attribute, which must be present.
				if (this["value"] == null)
				{
					oOutput.Append(" The element '" + Name + "' doesnot contain value of the subject.");
					return;
				}
				oContext["Subject"] = this["value"];
			}
		}
	}
}
