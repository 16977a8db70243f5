/*
 * Marks an unrecognized AML element in the output with its name, still rendering any nested
 * sub-elements between the opening and closing warnings.
 */
using System.Text;
using System.Collections;

namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// This element used as error sign.
	/// </summary>
	public class UnknownElement : Element
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		internal UnknownElement()
		{
		}
		#region Methods
		internal override void Init()
		{
			base.Init ();
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			oOutput.Append( " Unknown AML element ("+Name+") " );
			// The closing warning is written only when there are sub-elements, so a tag with no
			// block yields a single warning.
			if (SubElements.Count!=0)
			{
				SubElements.ProcessElements(oContext, oOutput);
				oOutput.Append( " End of unknown AML element ("+Name+") " );
			}
		}
		#endregion Methods
	}
}
