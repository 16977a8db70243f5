/*
 * Keeps named values per session URI, the last access time of each URI, and which URI the calling
 * thread works on. Overloads without a URI read the current thread's URI, which
 * AssignSession2Thread sets and UnassignThread drops, and they throw
 * URINotAssignedToThreadException when none is set. GetValue and SetValue first reject a URI whose
 * last access is older than TimeOut. They then refresh that access time and store or read the
 * value under a combined URI-and-key string.
 */
using System;
using System.Threading;
using System.Collections;
using Belririo;

namespace Belririo.Collections {
	/// <summary>
	/// Summary description for SessionManager.
	/// </summary>
	public class SessionManager {
		#region Local usage classes
		#endregion

		#region Members
		Hashtable m_oValues;
		Hashtable m_oLastAccess;
		/// <summary>
		/// Maps each Thread object to its session URI for the overloads that take no URI.
		/// </summary>
		Hashtable m_oAssignedSessions;
		TimeSpan  m_nTimeOut; // TimeSpan.MinValue for never
		#endregion

		#region Methods
		public void AssignSession2Thread (string oURI) {
			m_oAssignedSessions[Thread.CurrentThread] = oURI;
		}
		#endregion

		#region Methods
		/// <summary>
		/// URI "s1" and key "user" give the key "s1 user", so the same key name is kept apart per
		/// session.
		/// </summary>
		private string GenerateKeyHashValue (string oURI, string strKeyName) {
			return (oURI.ToString() + " " + strKeyName);
		}
		#endregion

		#region Access Methods
		public void Touch() {
			if (m_oAssignedSessions[Thread.CurrentThread] == null) {
				throw(new URINotAssignedToThreadException());
			}

			Touch((string)m_oAssignedSessions[Thread.CurrentThread]);
		}
		
		/// <summary>
		/// Refreshes the access time without the timeout check, so it also revives a URI that
		/// GetValue would reject.
		/// </summary>
		public void Touch(string oURI) {
			m_oLastAccess[oURI] = DateTime.Now;
		}

		public DateTime GetLastAccess () {
			if (m_oAssignedSessions[Thread.CurrentThread] == null) {
				throw(new URINotAssignedToThreadException());
			}

			return (GetLastAccess((string)m_oAssignedSessions[Thread.CurrentThread]));
		}
		
		public DateTime GetLastAccess (string oURI) {
			if (m_oLastAccess[oURI] != null) {
				return ((DateTime)m_oLastAccess[oURI]);
			} else {
				return (DateTime.MinValue);
			}
		}

		public object GetValue (string strKeyName) {
			if (m_oAssignedSessions[Thread.CurrentThread] == null) {
				throw(new URINotAssignedToThreadException());
			}

			return (GetValue((string)m_oAssignedSessions[Thread.CurrentThread], strKeyName));
		}
		public string GetValueString (string strKeyName) {
			if (m_oAssignedSessions[Thread.CurrentThread] == null) {
				throw(new URINotAssignedToThreadException());
			}

			return (GetValueString((string)m_oAssignedSessions[Thread.CurrentThread], strKeyName));
		}
		public int GetValueInt (string strKeyName) {
			if (m_oAssignedSessions[Thread.CurrentThread] == null) {
				throw(new URINotAssignedToThreadException());
			}

			return (GetValueInt((string)m_oAssignedSessions[Thread.CurrentThread], strKeyName));
		}

		public object GetValue (string oURI, string strKeyName) {
			// With a 20-minute timeout and last access at 10:00, a call at 10:21 throws and leaves
			// the time unchanged, while a call at 10:19 succeeds and moves it to 10:19. A URI with
			// no recorded access always passes this check.
			if ((m_nTimeOut != TimeSpan.MinValue) &&
			    (m_oLastAccess[oURI] != null) &&
			    ((DateTime)m_oLastAccess[oURI] + m_nTimeOut < DateTime.Now)) {
				throw (new TimeOutException());
			}

			m_oLastAccess[oURI] = DateTime.Now;

			return(m_oValues[	GenerateKeyHashValue(
											oURI,
											strKeyName
										)
							]);
		}
		public string GetValueString (string oURI, string strKeyName) {
			return((string)GetValue(oURI, strKeyName));
		}
		public int GetValueInt (string oURI, string strKeyName) {
			// Unboxing throws if the key is missing (null) or holds anything but a boxed int.
			return((int)GetValue(oURI, strKeyName));
		}

		public void SetValue (string strKeyName, object oValue) {
			if (m_oAssignedSessions[Thread.CurrentThread] == null) {
				throw(new URINotAssignedToThreadException());
			}

			SetValue((string)m_oAssignedSessions[Thread.CurrentThread], strKeyName, oValue);
		}

		public void SetValue (string oURI, string strKeyName, object oValue) {
			if ((m_nTimeOut != TimeSpan.MinValue) &&
			    (m_oLastAccess[oURI] != null) &&
			    ((DateTime)m_oLastAccess[oURI] + m_nTimeOut < DateTime.Now)) {
				throw (new TimeOutException());
			}

			m_oLastAccess[oURI] = DateTime.Now;

			m_oValues[	GenerateKeyHashValue(
										oURI,
										strKeyName
									)
						] = oValue;
		}

		public void UnassignThread() {
			m_oAssignedSessions.Remove(Thread.CurrentThread);
		}

		public TimeSpan TimeOut {
			get { return m_nTimeOut; }
			set { m_nTimeOut = value; }
		}

		public string Session {
			get { return ((string)m_oAssignedSessions[Thread.CurrentThread]); }
		}
		#endregion

		#region Constructors and Destructors
		#endregion
	}
}
