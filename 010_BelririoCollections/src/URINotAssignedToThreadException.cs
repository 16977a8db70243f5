using System;
using System.Runtime.Serialization;

namespace Belririo.Collections {
	/// <summary>
	/// Exception, welches verwendet wird wenn eine Session-URI an keinen Thread zugewiesen wurde.
	/// Diese Exception kann vom SessionManager generiert werden.
	/// Hauptsächlich wird auf diesem Weg verhindert, dass Threads versuchen über URI's einander direkt
	/// anzusprechen.
	/// </summary>
	[Serializable()]
	public class URINotAssignedToThreadException : Exception {
		#region Constructors and destructors
		// Required to implement deserialization.
		protected URINotAssignedToThreadException(SerializationInfo info, StreamingContext context)
				 :base(info, context) {
		}

		/// <summary>
		/// Thrown by the parameterless SessionManager accessors when the calling thread has no
		/// session assigned through AssignSession2Thread.
		/// </summary>
		public URINotAssignedToThreadException() {
		}
		#endregion
	}
}
