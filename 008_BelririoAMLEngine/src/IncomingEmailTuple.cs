namespace Belririo.AML.Engine
{
	/// <summary>
	/// This structure represent tuple, which contains the raw email and its recipient lists.
	/// </summary>
	public class IncomingEmailTuple
	{
		public byte[] Email;
		public List[] Recipients;
		/// <summary>
		/// Creates new tuple from raw email and list of recipients.
		/// </summary>
		/// <param name="aEmail">Raw email</param>
		/// <param name="aRecipients">List of recipients</param>
		public IncomingEmailTuple (byte[] aEmail, List[] aRecipients)
		{
			// The arrays are stored as given, so the caller shares them with this object.
			Email = aEmail;
			Recipients = aRecipients;
		}
	}
}
