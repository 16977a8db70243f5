namespace Belririo.SecureMail
{
	/// <summary>
	/// Specifies in what state of the Signed and Digest process a certain item may be in.
	/// </summary>
	public enum StateOfSignature
	{
		/// <summary>
		/// This portion of the MIME tree has not been parsed,
		/// and so the Signed/message-digest status is not known.
		/// </summary>
		NotParsed,
		
		/// <summary>
		/// This portion of the MIME tree is not signed, or does not contain a message digest.
		/// </summary>
		None,

		/// <summary>
		/// This portion of the MIME tree is signed or contains a checktable and a valid certificate is found,
		/// and the messages contents have been found to be invalid.
		/// 
		/// In PKCS#7 this is not a posibility.
		/// </summary>
		Invalid,

		/// <summary>
		/// This portion of the MIME tree is signed or contains a checktable and a valid certificate is found,
		/// and the messages contents have been found to be ok.
		/// 
		/// Or
		/// 
		/// The message-digest has been found to correctly represent the contents of the message
		/// and the entire message may be trusted to be the message wich the sender attended to send.
		/// </summary>
		OK,

		/// <summary>
		/// This portion of the MIME tree is signed or contains a checktable but no valid certificate is found,
		/// therefore the messages contents have not been verified.
		/// </summary>
		CanBeEncrypted,
	}
}
