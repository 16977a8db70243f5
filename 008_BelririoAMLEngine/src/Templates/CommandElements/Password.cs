/*
 * Writes a password, encoded per the element's encoder. It is taken from the context's Password
 * entry, or else from slot 1 of DynamicParameters; the missing-data notice appears only when both
 * are absent.
 */
using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates.CommandElements
{
    public class Password : Element
    {
        internal Password() { }

        public override void Process(Hashtable oContext, StringBuilder oOutput)
        {
            if (oContext["DynamicParameters"] == null && oContext["Password"] == null)
            {
                oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
                return;
            }
            oOutput.Append(Transform(
                oContext["Password"] == null ?
                (oContext["DynamicParameters"] as object[])[1] as string :
                oContext["Password"] as string, 
                oContext)
                );
        }
    }
}
