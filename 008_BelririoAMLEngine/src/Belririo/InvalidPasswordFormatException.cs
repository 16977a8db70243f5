using System;

namespace Belririo
{
	namespace AML
	{
		namespace Engine
		{
			/// <summary>
			/// If the password does not contain provided regular expressions.
			/// </summary>
			[Serializable]
			public class InvalidPasswordFormatException : Exception
			{
				protected InvalidPasswordFormatException(System.Runtime.Serialization.SerializationInfo info, 
					System.Runtime.Serialization.StreamingContext context) : base (info, context) {}
				public InvalidPasswordFormatException(string strMessage) : base(strMessage) {}
			}
		}
	}
}
