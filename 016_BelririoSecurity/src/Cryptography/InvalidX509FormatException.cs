/*
 * Reports data that is not in a valid X509 format; it has no fields, only default and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Belririo.Security.Cryptography {
	[Serializable()]
	public class InvalidX509FormatException : Exception {

		#region Construction
		protected InvalidX509FormatException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		
		public InvalidX509FormatException() {
		}
		#endregion
	}
}
