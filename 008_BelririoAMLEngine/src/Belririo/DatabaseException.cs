/*
 * An exception type for database failures, with a message constructor and the protected
 * constructor used to deserialize it.
 */
using System;

namespace Belririo
{
	namespace AML
	{
		namespace Engine
		{
			[Serializable]
			public class DatabaseException : Exception
			{
				protected DatabaseException(System.Runtime.Serialization.SerializationInfo info, 
					System.Runtime.Serialization.StreamingContext context) : base (info, context) {}
				public DatabaseException(string strMessage) : base(strMessage) {}
			}
		}
	}
}
