/*
 * Reports a certificate rejected as invalid; it has no fields, only default and serialization
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Belririo.Security.Cryptography {
	[Serializable()]
	public class InvalidCertificateException : Exception {

		#region Construction
		protected InvalidCertificateException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		
		public InvalidCertificateException() {
		}
		#endregion
	}
}
