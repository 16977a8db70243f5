/*
 * Holds a default decrypting key, its callback and a default character set.
 */
using Belririo.Security.Cryptography;

namespace Belririo.SecureMail
{
	public struct ParseStruct
	{
		public PKCS12 DefaultDecryptingKey;
		public PrivateKeyCallback DefaultDecryptingKeyCallback;
		public System.Text.Encoding DefaultCharSet;
	}
}
