/*
 * Models an e-mail as top-level header values plus a tree of attachment nodes held in Root, and
 * converts between that model and raw message bytes. Parse moves recognised header fields into
 * properties, keeps the remaining fields in HeaderFields, and hands the message to the tree to
 * distribute. BuildSource writes the header followed by the tree's own output. Signing and
 * encryption wrap the current Root in a container node, and the whole-mail queries walk down from
 * Root through single-child signed or encrypted containers. The default key and key callback are
 * copied into the build and parse parameter structs, so they must be set before building or
 * parsing for them to apply.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using Belririo.Collections;
using Belririo.Security.Cryptography;
using Belririo.SecureMail.Tree;

namespace Belririo.SecureMail
{
	public class Mail
	{
		/// <summary>
		/// Shared by all instances. Init uses it for the plain and HTML body parts, and it becomes
		/// the default charset for parsing; the setter replaces null with ASCII.
		/// </summary>
		private static Encoding m_oDefaultEncoding = Encoding.GetEncoding("iso-8859-2");
		
		/// <summary>
		/// While null, the parameter structs get DefaultKeyCallback instead.
		/// </summary>
		private PrivateKeyCallback	m_oPrivateKeyCallback		= null;
		private PKCS12				m_oDefaultPrivateKey		= null;

		/// <summary>
		/// Captures the text between one '&lt;' and the next '&gt;' with no angle brackets inside.
		/// With Matches, "&lt;a@b&gt; &lt;c@d&gt;" yields "a@b" and "c@d".
		/// </summary>
		static private Regex MessageIDParser = new Regex("<(?<MessageID>[^<>]*)>",RegexOptions.Compiled);

		private AttachmentsTreeNode			m_oRoot					= null;
		private EmailAddressTuple			m_oFrom					= null;
		private EmailAddressTuple			m_oReplyTo				= null;
		private EmailAddressTupleCollection	m_oTo					= null;
		private EmailAddressTupleCollection	m_oCC					= null;
		private string						m_strSubject			= null;
		private string						m_strMessageID			= null;
		private StringCollection			m_oReferences			= null;
		private MailHeaderFieldCollection	m_oHeaderFields			= null;
		/// <summary>
		/// MinValue means "not set"; GetMailHeader then stamps the current time instead.
		/// </summary>
		private DateTime					m_dSent					= DateTime.MinValue;

		public Mail()
		{
		}

		/// <summary>
		/// Parsing from a constructor uses default parameters before any default key or callback
		/// can have been set on this instance.
		/// </summary>
		public Mail(byte[] MailSource) : this()
		{
			Parse(MailSource);
		}

		public Mail(byte[] MailSource, ParseStruct ParsingParameters) : this()
		{
			Parse(MailSource, ParsingParameters);
		}

		public Mail (string From, string[] To, string Subject, string Body, string HTMLBody, params string[] FileNamesOfAttachments) : this()
		{
			Init(EmailAddressTuple.Parse(From), new EmailAddressTupleCollection(To), Subject, Body, HTMLBody, FileNamesOfAttachments, null);
		}

		public Mail (string From, string[] To, string Subject, string Body, string HTMLBody, params Attachment[] OtherAttachments) : this()
		{
			Init(EmailAddressTuple.Parse(From), new EmailAddressTupleCollection(To), Subject, Body, HTMLBody, null, OtherAttachments);
		}

		public Mail (string From, string[] To, string Subject, string Body, string[] FileNamesOfAttachments)
		{
			Init(EmailAddressTuple.Parse(From), new EmailAddressTupleCollection(To), Subject, Body, null, FileNamesOfAttachments, null);
		}

		public Mail (string From, string[] To, string Subject, string Body, params Attachment[] OtherAttachments)
		{
			Init(EmailAddressTuple.Parse(From), new EmailAddressTupleCollection(To), Subject, Body, null, null, OtherAttachments);
		}

		public Mail (string From, string[] To, string Subject, string Body)
		{
			Init(EmailAddressTuple.Parse(From), new EmailAddressTupleCollection(To), Subject, Body, null, null, null);
		}

		public Mail (EmailAddressTuple From, EmailAddressTupleCollection To, string Subject, string Body, string HTMLBody, string[] FileNamesOfAttachments)
		{
			Init(From, To, Subject, Body, HTMLBody, FileNamesOfAttachments, null);
		}

		public Mail (EmailAddressTuple From, EmailAddressTupleCollection To, string Subject, string Body, string HTMLBody, params Attachment[] OtherAttachments)
		{
			Init(From, To, Subject, Body, HTMLBody, null, OtherAttachments);
		}

		public Mail (EmailAddressTuple From, EmailAddressTupleCollection To, string Subject, string Body, string[] FileNamesOfAttachments)
		{
			Init(From, To, Subject, Body, null, FileNamesOfAttachments, null);
		}

		public Mail (EmailAddressTuple From, EmailAddressTupleCollection To, string Subject, string Body, Attachment[] OtherAttachments)
		{
			Init(From, To, Subject, Body, null, null, OtherAttachments);
		}

		public Mail (EmailAddressTuple From, EmailAddressTupleCollection To, string Subject, string Body)
		{
			Init(From, To, Subject, Body, null, null, null);
		}

		///<summary>
		///Initializes instance with plain, html body, various file attachments, and various information headers.
		///</summary>
		///<param name="From">Object representing the sender's address and name.</param>
		///<param name="To">Object containing addresses and names of principal recipients of the e-mail.</param>
		///<param name="Subject">Subject header field of the e-mail.</param>
		///<param name="Body">Plain text body of the e-mail. Can be sent even if empty.</param>
		///<param name="HTMLBody">HTML body of the e-mail. Can be null.</param>
		///<param name="FileNamesOfAttachments">An array of files to be attatched to the e-mail.
		///Base64 encoding is used. Can be null.</param>
		///<param name="Attachments">Additional attachments which will be added to the end of the e-mail.</param>
		private void Init(EmailAddressTuple From, EmailAddressTupleCollection To, string Subject, string Body, string HTMLBody, string[] FileNamesOfAttachments, Attachment[] Attachments)
		{
			this.From = From;
			this.To = To;
			this.Subject = Subject;

			AttachmentsTreeNode oRoot = null;

			Attachment oPlain = null;
			// Body shape: plain only gives the plain part as root, HTML only gives the HTML part,
			// both give an alternative container with plain first; neither leaves the root null.
			if(Body != null)
			{
				oPlain = new Attachment("text/plain", TransferEncodings.QuotedPrintable, DefaultEncoding, Body);
				oRoot = oPlain;
			}

			Attachment oHTMLBody = null;
			if(HTMLBody != null)
			{
				oHTMLBody = new Attachment("text/html", TransferEncodings.QuotedPrintable, DefaultEncoding, HTMLBody);
				oRoot = oHTMLBody;
			}

			if(oPlain != null  &&  oHTMLBody != null)
				oRoot = new AlternativeAttachmentsContainer(new Attachment[] {oPlain, oHTMLBody});

			// When file names are given, the Attachments array is ignored. The body root becomes
			// the first child of a new container, and each file follows as a Base64 attachment.
			if(FileNamesOfAttachments != null)
			{
				AttachmentsTreeNodesContainer oRootMulti = new AttachmentsTreeNodesContainer(new AttachmentsTreeNode[] {oRoot});
				foreach(string Name in FileNamesOfAttachments)
				{
					oRootMulti.AddSubnodes(new Attachment(TransferEncodings.Base64, Name));
				}
				oRoot = oRootMulti;
			}
			else
			{
				if(Attachments != null)
				{
					AttachmentsTreeNodesContainer oRootMulti;
					// An existing general container is reused, so the extra attachments become its
					// siblings-level children instead of being nested one level deeper.
					if(oRoot is AttachmentsTreeNodesContainer)
						oRootMulti = (AttachmentsTreeNodesContainer) oRoot;
					else
						oRootMulti = new AttachmentsTreeNodesContainer(new AttachmentsTreeNode[] {oRoot});
					oRootMulti.AddSubnodes(Attachments);
					oRoot = oRootMulti;
				}
			}
		
			Root = oRoot;
		}

		/// <summary>
		/// Root must be set; a null Root fails on the BuildSource call. Header bytes always come
		/// before the tree's bytes.
		/// </summary>
		public byte[] BuildSource(BuildStruct BuildingParameters)
		{
			ByteArrayCollection oSource = new ByteArrayCollection();
			
			oSource.Add(GetMailHeader());
			oSource.Add(Root.BuildSource(BuildingParameters));

			oSource.Join();
			return oSource.Join();
		}

		public byte[] BuildSource()
		{
			return BuildSource(GetDefaultBuildStruct());
		}

		public byte[] BuildSourceWithoutSMIME()
		{
			BuildStruct Build = GetDefaultBuildStruct();
			Build.IgnoreSMIMENodes = true;
			return BuildSource(Build);
		}

		/// <summary>
		/// The key is stored as the instance default, so it remains in effect for later builds and
		/// parses, not just this call.
		/// </summary>
		public byte[] BuildSource(PKCS12 KeyForSigning)
		{
			SetDefaultKey(KeyForSigning);
			return BuildSource();
		}

		public byte[] BuildSource(string PathToKeyForSigning, string Password)
		{
			SetDefaultKey(new PKCS12(PathToKeyForSigning, Password));
			return BuildSource();
		}

		/// <summary>
		/// The recipient certificate lives only in this call's parameter struct and is not
		/// remembered.
		/// </summary>
		public byte[] BuildSource(X509Certificate RecipientsCertificate)
		{
			BuildStruct Build = GetDefaultBuildStruct();
			Build.RecipientsCertificate = RecipientsCertificate;
			return BuildSource(Build);
		}

		public byte[] BuildSource(string RecipientsAddress)
		{
			BuildStruct Build = GetDefaultBuildStruct();
			Build.RecipientsAddress = RecipientsAddress;
			return BuildSource(Build);
		}

		public byte[] BuildSource(string PathToKeyForSigning, string Password, X509Certificate RecipientsCertificate)
		{
			SetDefaultKey(new PKCS12(PathToKeyForSigning, Password));
			BuildStruct Build = GetDefaultBuildStruct();
			Build.RecipientsCertificate = RecipientsCertificate;
			return BuildSource(Build);
		}

		public byte[] BuildSource(PKCS12 KeyForSigning, X509Certificate RecipientsCertificate)
		{
			SetDefaultKey(KeyForSigning);
			BuildStruct Build = GetDefaultBuildStruct();
			Build.RecipientsCertificate = RecipientsCertificate;
			return BuildSource(Build);
		}

		public byte[] BuildSource(string PathToKeyForSigning, string Password, string RecipientsAddress)
		{
			SetDefaultKey(new PKCS12(PathToKeyForSigning, Password));
			BuildStruct Build = GetDefaultBuildStruct();
			Build.RecipientsAddress = RecipientsAddress;
			return BuildSource(Build);
		}

		public byte[] BuildSource(PKCS12 KeyForSigning, string RecipientsAddress)
		{
			SetDefaultKey(KeyForSigning);
			BuildStruct Build = GetDefaultBuildStruct();
			Build.RecipientsAddress = RecipientsAddress;
			return BuildSource(Build);
		}

		/// <summary>
		/// Fields are written in a fixed order: From, Reply-To, To, CC, Subject, Message-ID, Date,
		/// References, then any extra fields. Only the address and subject fields are given UTF-8
		/// for encoding.
		/// </summary>
		private ByteArrayCollection GetMailHeader()
		{
			ByteArrayCollection oSource = new ByteArrayCollection();
			if(From != null)
				oSource.Add(new MailHeaderField("From", From.Build(), Encoding.UTF8).Build());
			if(ReplyTo != null)
				oSource.Add(new MailHeaderField("Reply-To", ReplyTo.Build(), Encoding.UTF8).Build());
			if(To != null)
				oSource.Add(new MailHeaderField("To", To.Build(), Encoding.UTF8).Build());
			if(CC != null)
				oSource.Add(new MailHeaderField("CC", CC.Build(), Encoding.UTF8).Build());
			if(!Tools.IsEmpty(Subject))
				oSource.Add(new MailHeaderField("Subject", Subject, Encoding.UTF8).Build());
			if(!Tools.IsEmpty(MessageID))
				oSource.Add(new MailHeaderField("Message-ID", "<" + MessageID + ">").Build());
			// A Date field is always written. Sent is used unless it is MinValue or MaxValue;
			// either value is converted to UTC and formatted with the "r" pattern.
			if(Sent != DateTime.MinValue  &&  Sent != DateTime.MaxValue)
				oSource.Add(new MailHeaderField("Date", Sent.ToUniversalTime().ToString("r")).Build());
			else
				oSource.Add(new MailHeaderField("Date", DateTime.Now.ToUniversalTime().ToString("r")).Build());
			if(ReferencedMessageIDs != null  &&  ReferencedMessageIDs.Count > 0)
			{
				// Each ID is wrapped in angle brackets and followed by a space, so IDs "a" and "b"
				// become "<a> <b>". The Count > 0 check guarantees a trailing space exists to
				// remove.
				StringBuilder oReferences = new StringBuilder();
				foreach(string ID in ReferencedMessageIDs)
				{
					oReferences.Append("<");
					oReferences.Append(ID);
					oReferences.Append("> ");
				}
				oReferences.Remove(oReferences.Length - 1, 1); // Remove last character, which will be space.

				oSource.Add(new MailHeaderField("References", oReferences.ToString()).Build());
			}
			// After Parse, these are the fields Parse did not turn into properties, so they are
			// written back unchanged.
			if(HeaderFields != null)
			{
				foreach(MailHeaderField Field in HeaderFields)
				{
					oSource.Add(Field.Build());
				}
			}
			return oSource;
		}

		/// <summary>
		/// Recipient values are cleared here; the overloads that need them set them afterwards on
		/// the returned struct.
		/// </summary>
		private BuildStruct GetDefaultBuildStruct()
		{
			BuildStruct Build = new BuildStruct();
			if(m_oPrivateKeyCallback == null)
				Build.DefaultSigningKeyCallback = new PrivateKeyCallback(DefaultKeyCallback);
			else
				Build.DefaultSigningKeyCallback = m_oPrivateKeyCallback;
			
			Build.DefaultSigningKey = m_oDefaultPrivateKey;
			Build.RecipientsAddress = null;
			Build.RecipientsCertificate = null;
			Build.IgnoreSMIMENodes = false;
			return Build;
		}

		/// <summary>
		/// Looks for the nearest signed container among the attachment's ancestors; with none, the
		/// attachment counts as unsigned.
		/// </summary>
		public static StateOfSignature IsAttachmentSigned(Attachment CheckedAttachment)
		{
			object SigningContainer =
				CheckedAttachment.FindNearestAncestor(typeof(SignedAttachmentsContainer));
			if(SigningContainer == null)
				return StateOfSignature.None;
			else
			{
				SignedAttachmentsContainer Cont = (SignedAttachmentsContainer) SigningContainer;
				return Cont.State;
			}
		}

		/// <summary>
		/// Looks for the nearest encrypted container among the attachment's ancestors; with none,
		/// the attachment counts as not encrypted.
		/// </summary>
		public static StateOfEncryption IsAttachmentEncrypted(Attachment CheckedAttachment)
		{
			object EncryptingContainer =
				CheckedAttachment.FindNearestAncestor(typeof(EncryptedAttachmentsContainer));
			if(EncryptingContainer == null)
				return StateOfEncryption.NotEncrypted;
			else
			{
				EncryptedAttachmentsContainer Cont = (EncryptedAttachmentsContainer) EncryptingContainer;
				return Cont.State;
			}
		}

		public static X509Certificate GetAttachmentSignatureCertificate(Attachment SignedAttachment)
		{
			object SigningContainer =
				SignedAttachment.FindNearestAncestor(typeof(SignedAttachmentsContainer));
			if(SigningContainer == null)
				return null;
			else
			{
				SignedAttachmentsContainer Cont = (SignedAttachmentsContainer) SigningContainer;
				return Cont.Certificate;
			}
		}

		public static X509Certificate GetAttachmentEncryptionCertificate(Attachment EncryptedAttachment)
		{
			object EncryptingContainer =
				EncryptedAttachment.FindNearestAncestor(typeof(EncryptedAttachmentsContainer));
			if(EncryptingContainer == null)
				return null;
			else
			{
				EncryptedAttachmentsContainer Cont = (EncryptedAttachmentsContainer) EncryptingContainer;
				return Cont.Certificate;
			}
		}

		/// <summary>
		/// Descends from Root only through encrypted containers that have exactly one child. For
		/// example, Encrypted then Signed gives true, while an encrypted root with two children, or
		/// a plain attachment as root, gives false.
		/// </summary>
		public bool IsWholeMailSigned()
		{
			AttachmentsTreeNode Last = Root;
			while(Last != null)
			{
				if(Last is SignedAttachmentsContainer)
					return true;
				if(Last is EncryptedAttachmentsContainer)
				{
					AttachmentsTreeNodeCollection Sons = Last.GetSons();
					if(Sons.Count != 1)
						return false;
					Last = Sons[0];
					continue;
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// This mirrors IsWholeMailSigned with the roles swapped: signed containers with exactly
		/// one child are passed through on the way to an encrypted one.
		/// </summary>
		public bool IsWholeMailEncrypted()
		{
			AttachmentsTreeNode Last = Root;
			while(Last != null)
			{
				if(Last is EncryptedAttachmentsContainer)
					return true;
				if(Last is SignedAttachmentsContainer)
				{
					AttachmentsTreeNodeCollection Sons = Last.GetSons();
					if(Sons.Count != 1)
						return false;
					Last = Sons[0];
					continue;
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// The walk is the same as in IsWholeMailSigned. If it stops at Root itself (or Root is
		/// null), the result is None; if it got past at least one encrypted container, the result
		/// is CanBeEncrypted. For example, an encrypted root over a single plain attachment yields
		/// CanBeEncrypted.
		/// </summary>
		public StateOfSignature StateOfWholeEmailSignature()
		{
			AttachmentsTreeNode Last = Root;
			while(Last != null)
			{
				if(Last is SignedAttachmentsContainer)
					return (Last as SignedAttachmentsContainer).State;
				if(Last is EncryptedAttachmentsContainer)
				{
					AttachmentsTreeNodeCollection Sons = Last.GetSons();
					if(Sons.Count != 1)
						break;
					Last = Sons[0];
					continue;
				}
				break;
			}

			if(Last == null  ||  Last.Equals(Root))
				return StateOfSignature.None;

			return StateOfSignature.CanBeEncrypted; // Because,
													// if this anc. was found ...
													// SignedAttachmentContainer would be returned.
		}

		/// <summary>
		/// NotEncrypted is returned whenever the walk ends without reaching an encrypted container.
		/// </summary>
		public StateOfEncryption StateOfWholeEmailEncryption()
		{
			AttachmentsTreeNode Last = Root;
			while(Last != null)
			{
				if(Last is EncryptedAttachmentsContainer)
					return (Last as EncryptedAttachmentsContainer).State;
				if(Last is SignedAttachmentsContainer)
				{
					AttachmentsTreeNodeCollection Sons = Last.GetSons();
					if(Sons.Count != 1)
						break;
					Last = Sons[0];
					continue;
				}
				break;
			}

			return StateOfEncryption.NotEncrypted;
		}

		/// <summary>
		/// Returns null unless the single-child walk through encrypted containers reaches a signed
		/// container.
		/// </summary>
		public X509Certificate GetCertificateOfWholeMailSignature()
		{
			AttachmentsTreeNode Last = Root;
			while(Last != null)
			{
				if(Last is SignedAttachmentsContainer)
					return (Last as SignedAttachmentsContainer).Certificate;
				if(Last is EncryptedAttachmentsContainer)
				{
					AttachmentsTreeNodeCollection Sons = Last.GetSons();
					if(Sons.Count != 1)
						return null;
					Last = Sons[0];
					continue;
				}
				return null;
			}
			return null;
		}

		public X509Certificate GetCertificateOfWholeMailEncryption()
		{
			AttachmentsTreeNode Last = Root;
			while(Last != null)
			{
				if(Last is EncryptedAttachmentsContainer)
					return (Last as EncryptedAttachmentsContainer).Certificate;
				if(Last is SignedAttachmentsContainer)
				{
					AttachmentsTreeNodeCollection Sons = Last.GetSons();
					if(Sons.Count != 1)
						return null;
					Last = Sons[0];
					continue;
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// Each recognised field is read with Find, which takes the first match, and is then
		/// removed with Remove, which drops every field of that name. Duplicates are therefore
		/// lost.
		/// </summary>
		public void Parse(byte[] MailSource, ParseStruct ParsingParameters)
		{
			if(MailSource == null || MailSource.Length == 0)
				throw new ArgumentException("The MailSource contains no data.");

			MailPart Mail = new MailPart(MailSource);
			MailHeaderFieldCollection Header = MailHeaderFieldCollection.ParseHeader(Mail);
			// Content* fields are dropped from the top-level header collection and so never end up
			// in HeaderFields.
			Header.RemoveStartsWith("Content");

			if(Header.Find("From") != null)
			{
				From = EmailAddressTuple.Parse(Header.Find("From").Body);
				Header.Remove("From");
			}
			if(Header.Find("Reply-To") != null)
			{
				ReplyTo = EmailAddressTuple.Parse(Header.Find("Reply-To").Body);
				Header.Remove("Reply-To");
			}
			if(Header.Find("To") != null)
			{
				To = new EmailAddressTupleCollection();
				To.Add(Header.Find("To").Body);
				Header.Remove("To");
			}
			if(Header.Find("CC") != null)
			{
				CC = new EmailAddressTupleCollection();
				CC.Add(Header.Find("CC").Body);
				Header.Remove("CC");
			}
			if(Header.Find("Subject") != null)
			{
				Subject = Header.Find("Subject").Body;
				Header.Remove("Subject");
			}

			// If there is no Message-ID field, the null Find result throws and the catch leaves
			// MessageID unchanged. If the field has no <...> part, the failed match sets MessageID
			// to an empty string.
			try{MessageID = MessageIDParser.Match(Header.Find("Message-ID").Body).Groups["MessageID"].Value; Header.Remove("Message-ID");}catch(Exception){}
			if(Header.Find("References") != null)
			{
				MatchCollection Matches = MessageIDParser.Matches(Header.Find("References").Body);

				StringCollection References = new StringCollection();
				foreach(Match M in Matches)
				{
					References.Add(M.Groups["MessageID"].Value);
				}
				ReferencedMessageIDs = References;

				Header.Remove("References");
			}
			if(Header.Find("Date") != null)
			{
				// An unparsable Date leaves Sent unchanged, but the field is removed either way.
				try{Sent = DateTime.Parse(Header.Find("Date").Body, CultureInfo.InvariantCulture);}catch(Exception){}
				Header.Remove("Date");
			}

			// Replaces any earlier HeaderFields, so a second Parse does not merge header fields.
			HeaderFields = Header;

			Root = AttachmentsTreeNode.Distribute(ParsingParameters, Mail);
		}

		public void Parse(byte[] MailSource)
		{
			Parse(MailSource, GetDefaultParsingParameters());
		}

		private ParseStruct GetDefaultParsingParameters()
		{
			ParseStruct Parsing = new ParseStruct();
			if(m_oPrivateKeyCallback == null)
				Parsing.DefaultDecryptingKeyCallback = new PrivateKeyCallback(DefaultKeyCallback);
			else
				Parsing.DefaultDecryptingKeyCallback = m_oPrivateKeyCallback;

			Parsing.DefaultDecryptingKey = m_oDefaultPrivateKey;
			Parsing.DefaultCharSet = DefaultEncoding;
			return Parsing;
		}

		public void SetDefaultKey(PKCS12 DefaultKey)
		{
			m_oDefaultPrivateKey = DefaultKey;
		}

		/// <summary>
		/// Passing null stores a DefaultKeyCallback delegate, which has the same effect as never
		/// calling this method.
		/// </summary>
		public void SetKeyCallback(PrivateKeyCallback KeyCallback)
		{
			if(KeyCallback != null)
				m_oPrivateKeyCallback = KeyCallback;
			else
				m_oPrivateKeyCallback = new PrivateKeyCallback(DefaultKeyCallback);
		}

		/// <summary>
		/// Returns the default key only when it differs from the key that was last tried; otherwise
		/// it throws PrivateKeyNotFoundException. A retry after the default key has already been
		/// used therefore stops instead of handing back the same key again.
		/// </summary>
		protected PKCS12 DefaultKeyCallback(PKCS12 LastKey)
		{
			if(m_oDefaultPrivateKey != null  &&  !LastKey.Equals(m_oDefaultPrivateKey))
				return m_oDefaultPrivateKey;
			throw new PrivateKeyNotFoundException();
		}

		/// <summary>
		/// Returns an empty collection rather than null when there is no tree.
		/// </summary>
		public AttachmentCollection GetAttachments()
		{
			if(Root == null)
				return new AttachmentCollection(new Attachment[0]);
			else
				return Root.GetDescendantAttachments();
		}

		public AttachmentsTreeNode Root
		{
			set
			{
				m_oRoot = value;
			}
			get
			{
				return m_oRoot;
			}
		}

		public EmailAddressTuple From
		{
			get
			{
				return m_oFrom;
			}
			set
			{
				m_oFrom = value;
			}
		}

		public EmailAddressTuple ReplyTo
		{
			get
			{
				return m_oReplyTo;
			}
			set
			{
				m_oReplyTo = value;
			}
		}

		public EmailAddressTupleCollection To
		{
			get
			{
				return m_oTo;
			}
			set
			{
				m_oTo = value;
			}
		}

		public EmailAddressTupleCollection CC
		{
			get
			{
				return m_oCC;
			}
			set
			{
				m_oCC = value;
			}
		}

		public string MessageID
		{
			get
			{
				return m_strMessageID;
			}
			set
			{
				m_strMessageID = value;
			}
		}

		public StringCollection ReferencedMessageIDs
		{
			get
			{
				return m_oReferences;
			}
			set
			{
				m_oReferences = value;
			}
		}

		public string Subject
		{
			get
			{
				return m_strSubject;
			}
			set
			{
				m_strSubject = value;
			}
		}

		public MailHeaderFieldCollection HeaderFields
		{
			get
			{
				return m_oHeaderFields;
			}
			set
			{
				m_oHeaderFields = value;
			}
		}

		public DateTime Sent
		{
			get
			{
				return m_dSent;
			}
			set
			{
				m_dSent = value;
			}
		}

		/// <summary>
		/// These folder properties forward to static OpenSSL fields, so a change applies
		/// process-wide to every Mail instance.
		/// </summary>
		public static string TrustedCertificateFolder
		{
			get
			{
				return OpenSSL.TRUSTED_CERTS_DIR;
			}
			set
			{
				OpenSSL.TRUSTED_CERTS_DIR = value;
			}
		}

		public static string StoredCertificateFolder
		{
			get
			{
				return OpenSSL.STORED_CERTS_DIR;
			}
			set
			{
				OpenSSL.STORED_CERTS_DIR = value;
			}
		}

		public static string CRLFolder
		{
			get
			{
				return OpenSSL.STORED_CRLS_DIR;
			}
			set
			{
				OpenSSL.STORED_CRLS_DIR = value;
			}
		}

		public static Encoding DefaultEncoding
		{
			get
			{
				return m_oDefaultEncoding;
			}
			set
			{
				if(value == null)
					m_oDefaultEncoding = Encoding.ASCII;
				else
					m_oDefaultEncoding = value;
			}
		}

		/// <summary>
		/// Wraps whatever Root is now, so calling it twice nests one signed container inside
		/// another.
		/// </summary>
		public void SignWith(PKCS12 SigningKey)
		{
			SignedAttachmentsContainer Parent = new SignedAttachmentsContainer(Root, SigningKey);
			Root = Parent;
		}

		public void SignWith(string PathToSigningKey, string Password)
		{
			SignWith(new PKCS12(PathToSigningKey, Password));
		}

		public void Sign()
		{
			SignedAttachmentsContainer Parent = new SignedAttachmentsContainer(Root);
			Root = Parent;
		}

		/// <summary>
		/// Calling Sign and then Encrypt puts the encrypted container outermost; the whole-mail
		/// queries handle either nesting order.
		/// </summary>
		public void Encrypt()
		{
			EncryptedAttachmentsContainer Parent = new EncryptedAttachmentsContainer(Root);
			Root = Parent;
		}

		public void DecryptNotDecryptedWithKey(PKCS12 Key)
		{
			DecryptNotDecryptedWithKey(Key, GetDefaultParsingParameters());
		}

		public void DecryptNotDecryptedWithKey(PKCS12 Key, ParseStruct ParsingParameters)
		{
			AttachmentsTreeNodeCollection Nodes =
				Root.GetDescendantsOfType(typeof(EncryptedAttachmentsContainer));
			foreach(EncryptedAttachmentsContainer Node in Nodes)
			{
				Node.DecryptWithKey(Key, ParsingParameters);
			}
			return;
		}

		/// <summary>
		/// Each matching node is replaced by a new general container that holds its former
		/// children. It takes the node's place under its father, or becomes Root, so the wrapper
		/// goes away but its contents stay in the tree.
		/// </summary>
		public void RemoveNodes(Type oDescendantType)
		{
			AttachmentsTreeNodeCollection Nodes = Root.GetDescendantsOfType(oDescendantType);

			foreach(AttachmentsTreeNode Node in Nodes)
			{
				AttachmentsTreeNodesContainer oSons = new AttachmentsTreeNodesContainer();

				foreach(AttachmentsTreeNode oSonNode in Node.GetSons())
				{
					Node.DisconnectSon(oSonNode);
					oSons.AddSubnodes(oSonNode);
				}

				if(!Node.Equals(Root))
				{
					Node.Father.DisconnectSon(Node);
					Node.Father.SetSons(oSons);
				}
				else
				{
					Root = oSons;
				}
			}
		}
	}
}
