/*
 * Holds one child node that is signed with S/MIME when the tree is built. The parsing constructor
 * verifies the part, records the signer's certificate, sets State to OK or Invalid and parses any
 * content recovered by verification into the child through Distribute. BuildSource signs the
 * child's joined source with the first usable key, in the order: the node's own key, BuildStruct's
 * default key, then one from BuildStruct's callback; it then marks the node OK with that key's
 * certificate.
 */
using System;
using Belririo.Security.Cryptography;
using Belririo.Collections;

namespace Belririo.SecureMail.Tree
{
	public class SignedAttachmentsContainer : AttachmentsTreeNode
	{
		public SignedAttachmentsContainer() { }
		public SignedAttachmentsContainer(AttachmentsTreeNode NodeForSigning) : this()
		{
			SignedNode = NodeForSigning;
		}
		public SignedAttachmentsContainer(AttachmentsTreeNode NodeForSigning, PKCS12 KeyForSigning)
			: this(NodeForSigning)
		{
			SigningKey = KeyForSigning;
		}

		public SignedAttachmentsContainer(ParseStruct ParsingParameters, MailPart Source)
		{
			m_eState = StateOfSignature.None;
			m_bEnveloped = false;
			byte[] MailSource = Source.GetBytes();
			byte[] Result = null;
			// Verification returns the signed content through Result; the certificate is read by a
			// second, separate call.
			SignState verifyStatus = (new SMIME()).VerifyMessage(MailSource, ref Result);
			m_oSigningCertificate = (new SMIME()).GetCertificateOfSign(MailSource);

			// Every status other than OK is recorded as Invalid.
			switch (verifyStatus)
			{
				case SignState.OK:
					{
						m_eState = StateOfSignature.OK;
						break;
					}
				default:
					{
						m_eState = StateOfSignature.Invalid;
						break;
					}
			}
			// Without recovered content the node keeps its state and certificate but has no child.
			if(Result != null)
			{
				SignedNode = AttachmentsTreeNode.Distribute(ParsingParameters, new MailPart(Result));
			}
		}
		public override Belririo.Collections.ByteArrayCollection BuildSource(BuildStruct BuildingParameters)
		{
			ByteArrayCollection ret = new ByteArrayCollection();

			if (this.SignedNode == null) return ret;
			if (BuildingParameters.IgnoreSMIMENodes) return SignedNode.BuildSource(BuildingParameters);

			// The node's key and the default key are used only when authenticated; the callback is
			// called with null and its key is used as returned.
			PKCS12 KeyForUse = null;
			if (this.SigningKey != null && this.SigningKey.IsAuthenticated)
			{
				KeyForUse = this.SigningKey;
			}
			else if (BuildingParameters.DefaultSigningKey != null 
				&& BuildingParameters.DefaultSigningKey.IsAuthenticated)
			{
				KeyForUse = BuildingParameters.DefaultSigningKey;
			}
			else if(BuildingParameters.DefaultSigningKeyCallback != null)
			{
				KeyForUse = BuildingParameters.DefaultSigningKeyCallback(null);
			}
			else 
			{
				throw new PrivateKeyNotFoundException();
			}

			ret.Add((new SMIME()).SignMessage(KeyForUse, SignedNode.BuildSource(BuildingParameters).Join()));

			// Building overwrites State and Certificate, so a parsed Invalid node reads OK with
			// the new signer afterwards.
			this.m_eState = StateOfSignature.OK;
			this.m_oSigningCertificate = KeyForUse.Certificate;

			return ret;
		}
		public StateOfSignature State { get { return m_eState; } }
		public X509Certificate Certificate { get { return m_oSigningCertificate; } }

		public PKCS12 SigningKey
		{
			get { return m_oSigningKey; }
			// Refuses an unauthenticated key and replaces the certificate with the key's own.
			set
			{
				if (!value.IsAuthenticated)
					throw new InvalidPasswordException(Operation.Sign, "The signing key is not authenticated by password!");
				m_oSigningKey = value;
				this.m_oSigningCertificate = m_oSigningKey.Certificate;
			}
		}

		public AttachmentsTreeNode SignedNode
		{
			get { return m_oSignedNode; }
			set 
			{
				if (value == null) 
				{ 
					if (m_oSignedNode != null) 
						m_oSignedNode.Father = null; 
					m_oSignedNode = null; 
					return; 
				}
				if (value.Father != this)
				{
					if (value.Father != null) 
						throw new InvalidOperationException("The attachment is tied to another node.");
					if (m_oSignedNode != null) 
						m_oSignedNode.Father = null;
					value.Father = this;
					m_oSignedNode = value;
				}
			}
		}


		/// <summary>
		/// Read only by HasContentType; the parsing constructor sets it to false.
		/// </summary>
		public bool Enveloped
		{
			get { return m_bEnveloped; }
			set { m_bEnveloped = value; }
		}


		public override AttachmentsTreeNodeCollection GetSons()
		{ return new AttachmentsTreeNodeCollection(SignedNode); }

		public override bool DisconnectSon(AttachmentsTreeNode Son)
		{
			if (SignedNode != null && SignedNode.Equals(Son))
			{
				SignedNode = null;
				return true;
			}
			return false;
		}

		public override void DestroySubtree()
		{
			if (SignedNode != null)
			{
				SignedNode.DestroySubtree();
				SignedNode = null;
			}
		}

		/// <summary>
		/// Matches only when Enveloped is true, and then for application/pkcs7-mime or
		/// multipart/signed in any case.
		/// </summary>
		protected override bool HasContentType(string ContentType) 
		{ return (Enveloped && ContentType.ToLower().Equals("application/pkcs7-mime")) 
			|| (Enveloped && ContentType.ToLower().Equals("multipart/signed")); }

		public override void SetSons(params AttachmentsTreeNode[] Sons)
		{
			if ((Sons == null) || Sons.Length != 1)
				throw new ArgumentException("One son can be attached to the node typed as a SignedAttachmentsContainer");
			SignedNode = Sons[0];
		}

		/// <summary>
		/// The child is cloned deeply and the key is shared; the certificate is copied after the
		/// key, so it matches this node even when it differs from the key's certificate.
		/// </summary>
		public override AttachmentsTreeNode Clone()
		{
			SignedAttachmentsContainer ret = new SignedAttachmentsContainer();

			if (this.SignedNode != null) ret.SignedNode = this.SignedNode.Clone();

			ret.Enveloped = this.Enveloped;
			ret.m_eState = this.m_eState;

			if (this.SigningKey != null)
				ret.SigningKey = this.SigningKey;	// During assigning the certificate is being assigned as well
			ret.m_oSigningCertificate = this.m_oSigningCertificate;

			return ret;
		}

		private X509Certificate m_oSigningCertificate;
		private PKCS12 m_oSigningKey;
		private AttachmentsTreeNode m_oSignedNode;
		private StateOfSignature m_eState = StateOfSignature.None;
		private bool m_bEnveloped = false;
	}
}
