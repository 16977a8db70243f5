/*
 * Writes the context's Command as text via ToString, encoded per the element's encoder, or a
 * notice when no command is present.
 */
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.CommandElements
{
	public class ProblemCommand : Element
    {
		internal ProblemCommand(){}

		public override void Process (Hashtable oContext, StringBuilder oOutput)
		{
            if (oContext["Command"] == null)
            {
                oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
                return;
            }
			oOutput.Append(Transform(oContext["Command"].ToString(), oContext));
		}
	}
}
