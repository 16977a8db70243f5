/*
 * Holds one child node that is encrypted with S/MIME when the tree is built. The parsing
 * constructor tries to decrypt the part, first with ParseStruct's default key and then with a key
 * from its callback; on success the plaintext is parsed into the child through Distribute and
 * State becomes Decrypted, otherwise the original part is kept and State is Encrypted.
 * DecryptWithKey can later decrypt a kept part with another key. Building encrypts the child's
 * source for a certificate taken from BuildStruct or looked up by the recipient's address.
 */
using System;
using Belririo.Collections;
using Belririo.Security.Cryptography;

namespace Belririo.SecureMail.Tree
{
	public class EncryptedAttachmentsContainer : AttachmentsTreeNode
	{
		public EncryptedAttachmentsContainer() { }
		public EncryptedAttachmentsContainer(AttachmentsTreeNode Son) { EncryptedNode = Son; }
		public EncryptedAttachmentsContainer(ParseStruct ParsingParameters, MailPart Source)
		{
			byte[] MailSource = Source.GetBytes();
			PKCS12 DecryptingKey = null;
			// The loop runs again only from the catch, when the default key failed; the next pass
			// asks the callback instead.
			while(true)
			{
				try
				{
					byte [] DecryptedMessage = null;
					if(ParsingParameters.DefaultDecryptingKey != null)
					{
						DecryptingKey = ParsingParameters.DefaultDecryptingKey;
					}
					else
					{
						// The callback receives the previous key: null on the first pass, or the
						// default key that just failed.
						DecryptingKey = ParsingParameters.DefaultDecryptingKeyCallback(DecryptingKey);
					}
					DecryptedMessage = (new SMIME()).DecryptMessage(DecryptingKey, MailSource);
					EncryptedNode = AttachmentsTreeNode.Distribute(ParsingParameters, new MailPart(DecryptedMessage));
					m_oDecryptingCertificate = DecryptingKey.Certificate;
					m_eState = StateOfEncryption.Decrypted;
					m_oEncryptedData = null;
				}
				catch
				{
					// Only a failed default key leads to a retry, and clearing it sends the next
					// pass to the callback, so the callback is asked at most once. Any other
					// exception in the try, including one from parsing the decrypted content, ends
					// in the Encrypted state with the source part kept.
					if(DecryptingKey != null)
					{
						if(ParsingParameters.DefaultDecryptingKey != null)
						{
							ParsingParameters.DefaultDecryptingKey = null;
							continue; // Try again
						}
					}

					m_eState = StateOfEncryption.Encrypted;
					m_oEncryptedData = Source;
				}
				break;
			}
		}
        public override ByteArrayCollection BuildSource(BuildStruct BuildingParameters)
        {
            ByteArrayCollection All = new ByteArrayCollection();

			// An undecrypted node has no plaintext son to encrypt again, so building it is
			// refused; without S/MIME layers its kept encrypted part is written as it came.
			if (m_eState != StateOfEncryption.Decrypted)
			{
				if (BuildingParameters.IgnoreSMIMENodes && m_oEncryptedData != null)
				{
					All.Add(m_oEncryptedData.GetBytes());
					return All;
				}
				throw new InvalidOperationException("The mail cannot be encrypted.");
			}

            // A node without a child builds to an empty collection.
            if (EncryptedNode == null) return All;

			// With IgnoreSMIMENodes the child's source is returned as plain, unencrypted bytes.
			if (BuildingParameters.IgnoreSMIMENodes) 
				return EncryptedNode.BuildSource(BuildingParameters);

			Belririo.Security.Cryptography.X509Certificate RecipientsCertificate = null;
			// An explicit certificate wins over an address lookup; with neither, building fails
			// with CertificateNotFoundException.
			if(BuildingParameters.RecipientsCertificate != null)
			{
				RecipientsCertificate = BuildingParameters.RecipientsCertificate;
			}
			else if(BuildingParameters.RecipientsAddress != null)
			{
				RecipientsCertificate = Belririo.Security.Cryptography.X509Certificate.GetCertificateForEmail(BuildingParameters.RecipientsAddress, null, false, false);
			}
			else
			{
				throw new CertificateNotFoundException(Belririo.Security.Cryptography.Operation.Encrypt, "The recipient's certificate for encryption didn't find.");
			}

			// The child's pieces are joined into one buffer, and the encrypted result is a single
			// entry.
			All.Add((new SMIME()).EncryptMessage(RecipientsCertificate,
				EncryptedNode.BuildSource(BuildingParameters).Join()));

			return All;
        }

		/// <summary>
		/// Acts only on an Encrypted node. Fields change only after decryption and parsing both
		/// succeed, so an exception leaves the node Encrypted with its data kept.
		/// </summary>
		public void DecryptWithKey(PKCS12 Key, ParseStruct ParsingParameters)
		{
			if (m_eState != StateOfEncryption.Encrypted) return;

			EncryptedNode = AttachmentsTreeNode.Distribute(ParsingParameters, new MailPart((new SMIME()).DecryptMessage(Key, m_oEncryptedData.GetBytes())));
			m_oDecryptingCertificate = Key.Certificate;
			m_eState = StateOfEncryption.Decrypted;
			m_oEncryptedData = null;
		}

		/// <summary>
		/// Indicates whether the message was encrypted and correctly decrypted.
		/// </summary>
		public StateOfEncryption State { get { return m_eState; } }

		/// <summary>
		/// Indicates the certificate that was used to decrypt the message
		/// or null if the message wasn't decrypted.
		/// </summary>
		public Belririo.Security.Cryptography.X509Certificate Certificate { get { return m_oDecryptingCertificate; } }

		/// <summary>
		/// This node will be encrypted!
		/// </summary>
		public AttachmentsTreeNode EncryptedNode
		{
			get { return m_oEncryptedNode; }
			// Null detaches the current child; any other node must be free or already this node's
			// child, and a replaced child is detached first.
			set 
			{
				if (value == null) 
				{ 
					if (m_oEncryptedNode != null) 
						m_oEncryptedNode.Father = null; 
					m_oEncryptedNode = null; 
					return; 
				}
				if (value.Father != this)
				{
					if (value.Father != null) 
						throw new InvalidOperationException("The attachment is tied to another node.");
					if (m_oEncryptedNode != null) 
						m_oEncryptedNode.Father = null;
					value.Father = this;
					m_oEncryptedNode = value;
				}
			}
		}

		public override AttachmentsTreeNodeCollection GetSons()
		{
			// An empty collection is returned rather than one holding null.
			if (EncryptedNode == null) return new AttachmentsTreeNodeCollection();
			return new AttachmentsTreeNodeCollection(EncryptedNode);
		}

		public override bool DisconnectSon(AttachmentsTreeNode Son)
		{
			if (EncryptedNode != null && EncryptedNode.Equals(Son))
			{
				EncryptedNode = null;
				return true;
			}
			return false;
		}

		public override void DestroySubtree()
		{
			if (EncryptedNode != null)
			{
				EncryptedNode.DestroySubtree();

				EncryptedNode = null;
			}
		}

		/// <summary>
		/// Only application/pkcs7-mime matches, in any case; the x-pkcs7-mime spelling does not.
		/// </summary>
		protected override bool HasContentType(string ContentType) { return ContentType.ToLower().Equals("application/pkcs7-mime"); }

		public override void SetSons(params AttachmentsTreeNode[] Sons)
		{
			if ((Sons == null) || Sons.Length != 1)
				throw new ArgumentException("One son can be attached to the node typed as a EncryptedAttachmentsContainer");

			EncryptedNode = Sons[0];
		}

		/// <summary>
		/// The child is cloned deeply, but the kept encrypted part and the certificate are the same
		/// objects as in this node.
		/// </summary>
		public override AttachmentsTreeNode  Clone()
		{
			EncryptedAttachmentsContainer ret = new EncryptedAttachmentsContainer();

			if (this.EncryptedNode != null) ret.EncryptedNode = this.EncryptedNode.Clone();

			ret.m_eState = this.m_eState;
			ret.m_oDecryptingCertificate = this.m_oDecryptingCertificate;
			ret.m_oEncryptedData = this.m_oEncryptedData;

			return ret;
		}

		private AttachmentsTreeNode m_oEncryptedNode;
		/// <summary>
		/// Starts as Decrypted so a node built in code around a plain child can be encrypted by
		/// BuildSource.
		/// </summary>
		private StateOfEncryption m_eState = StateOfEncryption.Decrypted;
		private Belririo.Security.Cryptography.X509Certificate m_oDecryptingCertificate = null;
		private MailPart m_oEncryptedData = null;
	}
}
