/*
 * Thrown when the certificate store holds no CRL for the requested URIs; it carries only the base
 * exception data.
 */
using System;
using System.Runtime.Serialization;

namespace Belririo.Security.Cryptography {
	[Serializable()]
	public class CRLNotFoundException : Exception {
		#region Construction
		protected CRLNotFoundException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		
		public CRLNotFoundException() {
		}
		
		public CRLNotFoundException(string Message) : base(Message) {
		}
		#endregion
	}
}
