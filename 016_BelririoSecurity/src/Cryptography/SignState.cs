namespace Belririo.Security.Cryptography
{
	/// <summary>
	/// Signature state. 
	/// </summary>
	/// 
	/// <remarks>
	/// Represents state of digital signature of signed PKCS#7 file.
	/// </remarks>
	public enum SignState
	{
		/// <summary>
		/// Signature is OK, but signing certificate is not signed by trusted CA. Cannot test signature
		/// if sign is OK.
		/// </summary> 
		NotTrustedCA,
		
		/// <summary>
		/// Sign is OK and certificate is all right (not expired, revoked etc...).
		/// </summary>
		OK,
		
		/// <summary>
		/// Cannot compute signing certificate. For example: certificate is revoked.
		/// </summary>
		CertificateNotValid,
		
		/// <summary>
		/// Cannot find signing certificate within PKCS#7 file. 
		/// </summary>
		CertificateNotFound,
		
		/// <summary>
		/// The sign is wrong. You can see it or with no trusted CA, or with this state.
		/// </summary>
		WrongSign

	}
}
