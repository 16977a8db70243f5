/*
 * Lists the keys of the hashtable in slot 2 of DynamicParameters, each passed through the encoder
 * and joined by a separator.
 */
using System.Text;
using System.Collections;

namespace Belririo.AML.Engine.Templates.CommandElements
{
	public class MessageProblemExtensions : Element
    {
        /// <summary>
        /// Replaced by the separator parameter whenever that parameter is present, even if it is
        /// empty.
        /// </summary>
        private string m_strSeparator = ", ";
		internal MessageProblemExtensions(){}

        internal override void Init()
        {
            base.Init ();
            if (this["separator"] != null)
                m_strSeparator = this["separator"];
        }

		public override void Process (Hashtable oContext, StringBuilder oOutput)
		{
            if (oContext["DynamicParameters"] == null)
            {
                oOutput.Append(" Context doesnot contain the data for the element '" + this.Name + "' ");
                return;
            }
            // No separator goes before the first key. Keys 'exe' and 'bat' give 'exe, bat', in the
            // hashtable's enumeration order.
            bool bFalg = true;
            foreach (string strMessage in ((oContext["DynamicParameters"] as object[])[2] as Hashtable).Keys)
            {
                if (!bFalg) oOutput.Append(m_strSeparator);
                else bFalg = false;
                oOutput.Append(Transform (strMessage, oContext));
            }
		}
	}
}
