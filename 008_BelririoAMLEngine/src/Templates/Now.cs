using System;
using System.Collections;
using System.Text;

namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// Writes the composition date and time from the context, optionally with a format attribute.
	/// </summary>
	public class Now : Element
	{
		internal Now()
		{
		}
		/// <summary>
		/// Process
		/// <newpara>This method process template elements and output its output to specified output</newpara>
		/// </summary>
		/// <param name="oContext">Input dynamic parameters: used this[] method to access values</param>
		/// <param name="oOutput">Output</param>
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["CompositionDateTime"] ==  null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			if (this["format"] == null)
			{
				// Without a format the value's own ToString is used, so any type is accepted.
				oOutput.Append(Transform(oContext["CompositionDateTime"].ToString(), oContext));
			}
			else
			{
				// A format requires the context value to be a DateTime, or the cast throws.
				oOutput.Append(Transform(((DateTime)oContext["CompositionDateTime"]).ToString(this["format"]), oContext));
			}
		}
	}
}
