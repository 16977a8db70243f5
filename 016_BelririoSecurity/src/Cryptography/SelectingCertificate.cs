namespace Belririo.Security.Cryptography
{
	/// <summary>
	/// Select certificate from given certificate collection 
	/// </summary>
	/// <param name="oCollection">Given collection of certificates</param>
	/// <returns>Found certificate or null pointer, if no certificate was found</returns>
	public delegate X509Certificate SelectingCertificate ( X509CertificateCollection oCollection ); 
}
