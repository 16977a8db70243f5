/*
 * Writes the name of the list in the context's List entry, encoded per the element's encoder, or a
 * notice when no list is present.
 */
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.ListElements
{
	public class ListName : Element
    {
        internal ListName() { }


		public override void Process (Hashtable oContext, StringBuilder oOutput)
        {
            if (oContext["List"] == null)
            {
                oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
                return;
            }
            oOutput.Append(Transform((oContext["List"] as IListContainer).List.Name, oContext));
        }
	}
}
