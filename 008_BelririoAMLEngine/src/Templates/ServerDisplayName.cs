/*
 * Outputs the server's configured display email name, passed through Transform with the current
 * context.
 */
using System.Collections;
using System.Text;
using Belririo.AML.Engine;

namespace Belririo.AML.Engine.Templates
{
	public class ServerDisplayName : Element
	{
		internal ServerDisplayName()
		{
		}
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			oOutput.Append(Transform(AML.Instance.DisplayEmailName, oContext));
		}
	}
}
