/*
 * Holds a default signing key and its callback, a recipient's certificate and address, and a flag
 * for SMIME nodes.
 */
using Belririo.Security.Cryptography;

namespace Belririo.SecureMail
{
	public struct BuildStruct
	{
		public PKCS12 DefaultSigningKey;
		public PrivateKeyCallback DefaultSigningKeyCallback;
		public X509Certificate RecipientsCertificate;
		public string RecipientsAddress;
		public bool IgnoreSMIMENodes;
	}
}
