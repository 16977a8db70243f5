/*
 * Reports a wrong password, recording the Operation involved and optional free-text detail. Both
 * fields survive runtime serialization through GetObjectData and the protected constructor. The
 * properties expose them as eOperation and strAdditionalData.
 */
using System;
using System.Runtime.Serialization;

namespace Belririo.Security.Cryptography {
	[Serializable()]
	public class InvalidPasswordException : Exception {
		private Operation m_eOperation;
		private string m_strAdditionalData;

		#region Construction
		/// <summary>
		/// Reads the two keys written in GetObjectData; renaming one side breaks deserialization.
		/// </summary>
		protected InvalidPasswordException(SerializationInfo info, StreamingContext context) : base(info,context) {
			this.m_eOperation = (Operation) info.GetInt16("m_eOperation");
			this.m_strAdditionalData = info.GetString("m_strAdditionalData");
		}
		
		override public void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("m_eOperation", (Int32) this.m_eOperation);
			info.AddValue("m_strAdditionalData", this.m_strAdditionalData);
		}

		public InvalidPasswordException(Operation eOperation) {
			this.m_eOperation = eOperation;
		}
	
		/// <summary>
		/// Sets the operation through the other constructor first; without this overload,
		/// strAdditionalData stays null.
		/// </summary>
		public InvalidPasswordException(Operation eOperation, string strAdditionalData) : this(eOperation) {
			this.m_strAdditionalData = strAdditionalData;
		}
		#endregion
			
		#region Public Properties
		public Operation eOperation {
			get { return this.m_eOperation; }
		}

		public string strAdditionalData {
			get { return this.m_strAdditionalData; }
		}
		#endregion
	}
}
