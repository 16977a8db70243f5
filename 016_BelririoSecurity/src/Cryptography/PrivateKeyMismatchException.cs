using System;
using System.Runtime.Serialization;

namespace Belririo.Security.Cryptography {
	/// <summary>
	/// Raised when the private key does not belong to the certificate it is used with.
	/// </summary>
	[Serializable()]
	public class PrivateKeyMismatchException : Exception {

		#region Construction
		protected PrivateKeyMismatchException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		
		public PrivateKeyMismatchException() {
		}

		public PrivateKeyMismatchException(string Message) : base(Message) {
		}
		#endregion
	}
}
