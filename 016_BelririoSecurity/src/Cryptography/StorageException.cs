using System;
using System.Runtime.Serialization;

namespace Belririo.Security.Cryptography {
	/// <summary>
	/// Raised when the openssl program or the certificate store fails; the message carries the program's error output.
	/// </summary>
	[Serializable()]
	public class StorageException : Exception {

		#region Construction
		protected StorageException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		
		public StorageException() {
		}

		public StorageException(string Message) : base(Message) {
		}
		#endregion
	}
}
