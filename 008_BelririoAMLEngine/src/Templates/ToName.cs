using System.Text;
using System.Collections;
namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// Summary description for ToName.
	/// </summary>
	public class ToName : Element
	{
		#region Constructors
		/// <summary>
		/// the constructor for this class
		/// </summary>
		internal ToName()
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
			// The name is looked up by e-mail, so the element needs RecipientEmail in the context,
			// not a name key.
			if (oContext["RecipientEmail"]==null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '"+Name+"' ");
				return;
			}
			Member oMember=Member.FindByEmail(oContext["RecipientEmail"] as string);
			// An address with no matching member writes nothing at all, unlike a missing address,
			// which writes a notice.
			if (oMember != null)
				oOutput.Append( Transform(oMember.FullName, oContext) );
		}
		#endregion Methods
	}
}
