using System.Collections;
using System.Text;

namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// Sets the Subject in the context and writes nothing of its own.
	/// </summary>
	public class SetSubject : Element
	{
		internal SetSubject()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (SubElements.Count > 0)
			{
				// With sub-elements a value attribute must still be present, though the subject
				// comes from the sub-elements' output.
				if (this["value"] == null)
				{
					oOutput.Append(" The element '" + Name + "' doesnot contain value of the subject.");
					return;
				}
				StringBuilder oValueOutput = new StringBuilder();
				// Output of the sub-elements goes into a separate buffer and never into the mail
				// text.
				this.SubElements.ProcessElements(oContext, oValueOutput);
				oContext["Subject"] = oValueOutput.ToString();
			}
			else
			{
				oContext["Subject"] = this["value"];
			}
		}
	}
}
