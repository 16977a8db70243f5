/*
 * A serializable exception that carries only a message; the protected constructor rebuilds it from
 * serialized data during deserialization.
 */
using System;

namespace Belririo.SecureMail
{
	[Serializable()]
	public class CannotFindMailPartParserException : System.Exception
	{
		protected CannotFindMailPartParserException(
			System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) : base (info, context) {}
		public CannotFindMailPartParserException(System.String Message) : base(Message) {}
	}
}
