/*
 * Exception for an invalid content type; the protected constructor lets the serialization runtime
 * rebuild it.
 */
using System;
using System.Runtime.Serialization;


namespace Belririo.SecureMail
{
	[Serializable()]
	public class InvalidContentTypeException : Exception
	{

		#region Constructors
		protected InvalidContentTypeException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		public InvalidContentTypeException()
		{
		}
		public InvalidContentTypeException(string Message) : base (Message)
		{
		}
		#endregion

	}
}
