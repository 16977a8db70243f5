/*
 * Factory for the certificate store: each call to GetCertificateStorage builds and returns a new
 * OpenSSL object as an ICertificateStorage.
 */
using Belririo.Logger;
using Belririo.IO;
using Belririo.Collections;
using Belririo.Security.Cryptography;

namespace Belririo.Security.Cryptography {
	public sealed class CertificateStorage {
		// Construct
		private CertificateStorage() { }

		// Public Methods
		public static ICertificateStorage GetCertificateStorage() {
			return new OpenSSL();
		}

	} // class CertificateStorage
}
