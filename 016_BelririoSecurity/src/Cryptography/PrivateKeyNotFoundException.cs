using System;
using System.Runtime.Serialization;

namespace Belririo.Security.Cryptography {
	/// <summary>
	/// Raised when no private key can be had for signing or decrypting.
	/// </summary>
	[Serializable()]
	public class PrivateKeyNotFoundException : Exception {

		#region Construction
		protected PrivateKeyNotFoundException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		
		public PrivateKeyNotFoundException() {
		}

		public PrivateKeyNotFoundException(string Message) : base(Message) {
		}
		#endregion
	}
}
