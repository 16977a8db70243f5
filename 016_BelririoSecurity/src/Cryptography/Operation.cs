namespace Belririo.Security.Cryptography
{
	/// <summary>
	/// Identifies operation, that is running.
	/// </summary>
	public enum Operation
	{

		/// <summary>
		/// Identifies encryption message operation.
		/// </summary>
		Encrypt, 
		
		/// <summary>
		/// Identifies signing message operation. 
		/// </summary>
		Sign,

		/// <summary>
		/// Identifies decrypting message operation. 
		/// </summary>
		Decrypt, 
		
		/// <summary>
		/// Identifies verifying digital signature. 
		/// </summary>
		Verify,

		/// <summary>
		/// Identifies PKCS#12 store operating. 
		/// </summary>
		PKCS12,
		
		/// <summary>
		/// Identifies PKCS#7 store operating. 
		/// </summary>
		PKCS7,

		/// <summary>
		/// Identifies X.509 certificate operating. 
		/// </summary>
		X509,
		
		/// <summary>
		/// Identifies finding certificate for EMail 
		/// </summary>
		ForEmailFinding


	}
	


}
