using System.Text;
using System.Collections;

namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// Summary description for ToAddr.
	/// </summary>
	public class ToAddr : Element
	{
		#region Constructors
		/// <summary>
		/// the constructor for this class
		/// </summary>
		internal ToAddr()
		{
		}
		#endregion Constuctors

		#region Methods
		/// <summary>
		/// Processing the email.
		/// </summary>
		/// <param name="oContext"></param>
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			// Only a null value counts as missing; a non-string value becomes null through the "as
			// string" cast and is still passed to Transform.
			if (oContext["RecipientEmail"]==null)
			{
				// The notice goes into the rendered output instead of an exception, so rendering
				// always continues.
				oOutput.Append(" Context doesnot contain the data for the element '"+Name+"' ");
				return;
			}
			oOutput.Append( Transform(oContext["RecipientEmail"] as string, oContext) );
		}
		#endregion Methods
	}
}
