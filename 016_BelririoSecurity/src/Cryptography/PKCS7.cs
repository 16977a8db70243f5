namespace Belririo.Security.Cryptography
{
	/// <summary>
	/// A PKCS#7 structure in PEM, as "smime -pk7out" prints it.
	/// </summary>
	public class PKCS7
	{
		private string m_strSource;

		public PKCS7(string strSource)
		{
			m_strSource = strSource;
		}

		/// <summary>
		/// Returns the certificates the structure carries, each put into the store first so that
		/// it can be found by its ID.
		/// </summary>
		public X509CertificateCollection GetAndStoreCertificates()
		{
			X509CertificateCollection oCollection = OpenSSL.ParseX509CertificatesFromPKCS7(m_strSource);
			foreach (X509Certificate oCert in oCollection)
			{
				if (!CertificateStorage.GetCertificateStorage().IsStoredCertificate(oCert))
					oCert.Store();
			}
			return oCollection;
		}
	}
}
