namespace Belririo.SecureMail
{
	/// <summary>
	/// Specifies in what state of the encrypted and encoded process a certain item may be in.
	/// </summary>
	public enum StateOfEncryption
	{
		/// <summary>
		/// This portion of the MIME tree has not been parsed,
		/// and so the encryption status is not known.
		/// </summary>
		NotParsed,
		
		/// <summary>
		/// This portion of the MIME tree is not encrypted.
		/// </summary>
		NotEncrypted,

		/// <summary>
		/// This portion of the MIME tree is encrypted,
		/// but no key could be found to decrypt this portion of the tree.
		/// </summary>
		Encrypted,

		/// <summary>
		/// This portion of the MIME tree is encrypted, but has been
		/// decrypted succesfully.
		/// </summary>
		Decrypted,
	}
}
