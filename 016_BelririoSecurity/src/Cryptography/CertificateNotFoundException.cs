/*
 * Reports a certificate that could not be found, recording the Operation involved and optional
 * free-text detail. Both fields survive runtime serialization through GetObjectData and the
 * protected constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Belririo.Security.Cryptography {
	[Serializable()]
	public class CertificateNotFoundException : Exception {
		private Operation m_eOperation;
		private string m_strAdditionalData;

		#region Construction
		/// <summary>
		/// Reads back the values GetObjectData writes; the key names must match in both places.
		/// </summary>
		protected CertificateNotFoundException(SerializationInfo info, StreamingContext context) : base(info,context) {
			this.m_eOperation = (Operation) info.GetInt16("m_eOperation");
			this.m_strAdditionalData = info.GetString("m_strAdditionalData");
		}

		override public void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("m_eOperation", (Int32) this.m_eOperation);
			info.AddValue("m_strAdditionalData", this.m_strAdditionalData);
		}

		public CertificateNotFoundException(Operation Operation) {
			this.m_eOperation = Operation;
		}

		/// <summary>
		/// Chains to the single-argument constructor for the operation; with that constructor
		/// alone, AdditionalData stays null.
		/// </summary>
		public CertificateNotFoundException(Operation Operation, string AdditionalData) : this(Operation) {
			this.m_strAdditionalData = AdditionalData;
		}
		#endregion

		#region Public Properties
		public Operation Operation {
			get { return this.m_eOperation; }
		}

		public string AdditionalData {
			get { return this.m_strAdditionalData; }
		}
		#endregion
	}
}
