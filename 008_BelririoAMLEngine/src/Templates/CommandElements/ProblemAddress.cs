/*
 * Writes the string in slot 0 of DynamicParameters through the element's encoder, or a notice when
 * DynamicParameters is missing.
 */
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.CommandElements
{
	public class ProblemAddress : Element
    {
		internal ProblemAddress(){}

		public override void Process (Hashtable oContext, StringBuilder oOutput)
		{
            if (oContext["DynamicParameters"] == null)
            {
                oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
                return;
            }
            oOutput.Append(Transform ((oContext["DynamicParameters"] as object[])[0] as string, oContext));
        }
	}
}
