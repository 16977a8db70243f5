namespace Belririo.Security.Cryptography
{
	/// <summary>
	/// Represents state of certificate.
	/// </summary>
	public enum CertificateState
	{
		/// <summary>
		/// Certificate is signed by CA, that is not trusted within this PC.
		/// </summary>
		SignedByNotTrusted,
		
		/// <summary>
		/// Certificate is all right.
		/// </summary>
		OK,
		
		/// <summary>
		/// Certificate is revoked.
		/// </summary>
		Revoked,
		
		/// <summary>
		/// Signed certificate has wrong sign.
		/// </summary>
		/// <remarks>
		/// Signed certificate has wrong sign - someone changes the certificate.
		/// </remarks>
		WrongSign,
		
		/// <summary>
		/// Certificate expired - Date-to bigger than curren time.
		/// </summary> 
		Expirated,

		/// <summary>
		/// Certificate is not yet effective - Date-from bigger than current time.
		/// </summary> 
		NotEffective,

		/// <summary>
		/// State of certificates is not verified.
		/// </summary>
		NotVerified
	}


}
