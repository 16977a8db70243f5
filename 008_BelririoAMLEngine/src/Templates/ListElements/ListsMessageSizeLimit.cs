/*
 * Writes the integer in slot 2 of DynamicParameters as text without applying the encoder, or a
 * notice when that slot does not hold an int.
 */
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.ListElements
{
	public class ListsMessageSizeLimit : Element
    {
        internal ListsMessageSizeLimit() { }


		public override void Process (Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["DynamicParameters"] == null || !((oContext["DynamicParameters"] as object[])[2] is int))
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
				return;
			}
			oOutput.Append((oContext["DynamicParameters"] as object[])[2].ToString());
		}
	}
}
