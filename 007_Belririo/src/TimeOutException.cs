namespace Belririo {
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Exception with application specific errors.
	/// </summary>
	[Serializable]
	public class TimeOutException : System.Exception {
		/// <summary>
		/// Serialization constructor, so the exception can cross serialization boundaries.
		/// </summary>
		protected TimeOutException(SerializationInfo info,  StreamingContext context) : base(info,context) {
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		public TimeOutException() {
		}
	}
}
