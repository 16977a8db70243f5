using System;
using System.Runtime.Serialization;

namespace Belririo.Security
{
	/// <summary>
	/// Is thrown when the entered password is not in the right format (for example, too short).
	/// </summary>
	[Serializable]
	public class InvalidPasswordFormatException : System.Exception
	{
        /// <summary>
        /// The exception that is thrown when a deserialization error occurs.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown. </param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">info is null. </exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or System.Exception.HResult is zero (0). </exception>
        protected InvalidPasswordFormatException(SerializationInfo info, StreamingContext context) : 
			base(info, context) {}
		
        /// <summary>
        /// Initializes a new instance of the InvalidPasswordFormatException class.
        /// </summary>
		public InvalidPasswordFormatException() {}
	}
}
