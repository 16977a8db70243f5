/*
 * Exception whose text is the ID of a message that was not found, with the constructor that
 * serialization needs.
 */
using System;
using System.Runtime.Serialization;

namespace Belririo.AML.Engine
{
	#region MessageNotFoundException
	[Serializable]
	public class MessageNotFoundException : Exception
	{
		protected MessageNotFoundException(SerializationInfo info, StreamingContext context) : base (info, context){}

		public MessageNotFoundException (int nID) : base(nID.ToString())	{}	
	}
	#endregion
}
