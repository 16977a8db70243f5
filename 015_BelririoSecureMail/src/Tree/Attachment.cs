/*
 * Represents a single leaf part of a mail: its body bytes plus content type, charset, transfer
 * encoding, file name and inline flag. A parsed body is kept encoded in m_oSource together with
 * the transfer encoding it had when parsed. It is decoded into m_aData only on the first
 * GetAttachmentData call. Setting data, loading a file or setting a string body replaces both
 * fields. BuildSource writes the MIME headers and the body encoded with the current Encoding. The
 * tree-structure overrides make this node a leaf that refuses children.
 */
namespace Belririo.SecureMail.Tree
{
	using System;
	using System.Text;
	using System.IO;
	using Microsoft.Win32;
	using Belririo.Collections;

	/// <summary>
	/// Objects of this type represent attachments.
	/// </summary>
	public class Attachment : AttachmentsTreeNode
	{
		#region [ Constructors ]
		/// <summary>
		/// Constructor.
		/// </summary>
		public Attachment() : base()
		{
			// The Charset setter turns null into ASCII, so Charset never returns null.
			Charset = null;
			ContentType = null;
			Encoding = TransferEncodings.Base64;
			FileName = null;
			Inline = false;
		}

		/// <summary>
		/// Make an attachment from an existing file.
		/// </summary>
		/// <param name="FileName">Name of the file to be an attachment</param>
		public Attachment(TransferEncodings TransferEncoding, string FileName) : this()
		{
			Encoding = TransferEncoding;
			// Load sets Encoding to Base64 itself, so the TransferEncoding passed in ends up
			// replaced.
			Load(FileName);
		}

		/// <summary>
		/// Make an attachment from a byte array.
		/// </summary>
		public Attachment(string ContentType, TransferEncodings TransferEncoding, byte[] Data) : this(ContentType, TransferEncoding)
		{
			SetAttachmentData(Data);
		}

		public Attachment(string ContentType, TransferEncodings TransferEncoding, byte[] Data, string FileName) : this(ContentType, TransferEncoding, Data)
		{
			this.FileName = FileName;
		}

		public Attachment(string ContentType, TransferEncodings TransferEncoding, Encoding Charset, string Body) : this(ContentType, TransferEncoding)
		{
			SetBodyFromString(Body, Charset);
		}

		public Attachment(string ContentType, TransferEncodings TransferEncoding, string Body) : this(ContentType, TransferEncoding, System.Text.Encoding.ASCII, Body)
		{
		}

		public Attachment(string ContentType, TransferEncodings TransferEncoding) : this(ContentType)
		{
			Encoding = TransferEncoding;
		}

		public Attachment(string ContentType) : this()
		{
			this.ContentType = ContentType;
		}

		/// <summary>
		/// This constructor does not chain to this(), so values come from field initializers:
		/// Encoding stays Binary when no Content-Transfer-Encoding header exists, and Charset stays
		/// ASCII without a Content-Type header.
		/// </summary>
		public Attachment(ParseStruct ParsingParameters, MailPart AttachmentSource)
		{
			int Offset = 0;
			MailHeaderFieldCollection MailHeaders = MailHeaderFieldCollection.ParseHeader(AttachmentSource, ref Offset);
			if(MailHeaders.Find("Content-Type") != null)
			{
				ContentTypeMailHeaderField ctheader = new ContentTypeMailHeaderField(MailHeaders.Find("Content-Type"));
				String charset = ctheader["charset"];
				// The charset parameter is used only when the parsed charset object's header name
				// matches it ignoring case. Any other value, or a missing one, falls back to
				// ParsingParameters.DefaultCharSet.
				Charset = (charset != null && ctheader.MailPartCharset.HeaderName.Equals(charset, StringComparison.OrdinalIgnoreCase))
					? ctheader.MailPartCharset
					: ParsingParameters.DefaultCharSet;
				ContentType = ctheader.MailPartContentType;
			}
			// RFC 2045: no Content-Type means text/plain; us-ascii (the Charset default).
			else ContentType = "text/plain";

			if(MailHeaders.Find("Content-Disposition") != null)
			{
				ContentDispositionMailHeaderField cdheader = new ContentDispositionMailHeaderField(MailHeaders.Find("Content-Disposition"));
				FileName = cdheader.MailPartFileName;
				// Any disposition other than attachment, such as inline or an unknown word, counts
				// as inline. A part with no Content-Disposition header is also inline.
				Inline = !cdheader.MailPartContentDisposition.ToLower().Equals("attachment");
			}
			else Inline = true;

			if(MailHeaders.Find("Content-Transfer-Encoding") != null)
			{
				ContentTransferEncodingMailHeaderField etheader = new ContentTransferEncodingMailHeaderField(MailHeaders.Find("Content-Transfer-Encoding"));
				Encoding = etheader.MailPartTransferEncoding;
			}

			// The body stays undecoded until needed. m_eSourceEncoding records how it was encoded,
			// so changing Encoding later for output does not change how it is decoded.
			if(Offset < AttachmentSource.Length)
			{
				m_oSource = AttachmentSource.Subpart(Offset);
				m_eSourceEncoding = Encoding;
			}
			else
			{
				// A header with no body gives empty data rather than null.
				m_aData = new byte[0];
				m_oSource = null;
			}
		}
		#endregion
		#region [ Public properties ]
		/// <summary>
		/// Holds the raw, still-encoded body while it has not yet been decoded into m_aData; null
		/// once decoded or replaced.
		/// </summary>
		private MailPart m_oSource = null;
		private TransferEncodings m_eSourceEncoding = TransferEncodings.Binary;
		private byte[] m_aData = null;
		private String m_strContentType = null;
		private TransferEncodings m_eEncoding = TransferEncodings.Binary;
		private Encoding m_oCharset = System.Text.Encoding.ASCII;
		private string m_strFileName = null;
		private bool m_bInline = false;

		/// <summary>
		/// Gets the MIME type of the attachment.
		/// </summary>
		/// <value>A string representing the node's content type. 
		/// Setting a value with a type different than the acceptable
		/// for the specific implementation can result in an exception or
		/// a strange behavior.</value>
		public virtual string ContentType
		{
			set { m_strContentType = value; }
			// A null or empty content type reads as the empty string, never null.
			get { return Tools.IsEmpty(m_strContentType) ? "" : m_strContentType; }
		}

		/// <summary>
		/// Gets or sets the attachment's transfer encoding, described by the MIME specification as Content-Transfer-Encoding.
		/// </summary>
		/// <value>A TransferEncodings value.</value>
		public virtual TransferEncodings Encoding
		{
			set { m_eEncoding = value; }
			get { return m_eEncoding; }
		}

		/// <summary>
		/// Gets or sets the attachment's encoding for textual mode.
		/// </summary>
		/// <value>An <see cref="T:System.Text.Encoding">Encoding</see> object that describes the character set used as body of the attachment.</value>
		/// <remarks>To set no character set for a textual attachment you can 
		/// assign Encoding.ASCII, but this does not actually matter.</remarks>
		public virtual Encoding Charset
		{
			set
			{
				if(value == null) value = System.Text.Encoding.ASCII;
				m_oCharset = value;				
			}

			get { return m_oCharset; }
		}

		public virtual string FileName
		{
			set { m_strFileName = value; }
			get { return m_strFileName; }
		}

		public virtual bool Inline
		{
			set { m_bInline = value; }
			get { return m_bInline; }
		}
		#endregion
		#region [ Attachment manipulations methods ]
		/// <summary>
		/// The first call decodes m_oSource according to m_eSourceEncoding and caches the result;
		/// later calls return the cached bytes.
		/// </summary>
		public virtual byte[] GetAttachmentData()
		{
			if(m_oSource != null)
			{
				switch(m_eSourceEncoding)
					{
						case TransferEncodings.Bit8:
						case TransferEncodings.Bit7:
						case TransferEncodings.Binary:
							m_aData = m_oSource.GetRange(0);
							break;
						case TransferEncodings.QuotedPrintable:
							m_aData = RFCCodes.DecodeQuotedPrintable(m_oSource);
							break;
						case TransferEncodings.Base64:
							m_aData = RFCCodes.DecodeBase64(m_oSource);
							break;
					}
					// The source is dropped after decoding, so the decode runs only once.
					m_oSource = null;
			}

			return m_aData;
		}

		/// <summary>
		/// New data also discards any pending undecoded source, so it cannot overwrite the data on
		/// a later read.
		/// </summary>
		public virtual void SetAttachmentData(byte[] Data)
		{
			m_aData = Data;
			m_oSource = null;
		}

		public virtual void Save(string FileName)
		{
			// After the first GetAttachmentData call the decoded bytes are cached, so the later
			// calls here do not decode again.
			if(GetAttachmentData() == null) throw new System.InvalidOperationException("This attachment cannot be saved. The attachment has no content.");
			
			FileStream fs = System.IO.File.Create(FileName);
			fs.Write(GetAttachmentData(), 0, GetAttachmentData().Length);
			fs.Close();
		}

		public virtual void Load(string FileName)
		{
			if(FileName == null) throw new System.NullReferenceException("The name of the file to be loaded as an attachment's body is null.");

			// The whole file is read into memory. The content type then comes from the file
			// extension, and only the file name without its directory is kept.
			FileStream fs = System.IO.File.Open(FileName, System.IO.FileMode.Open);
			byte[] data = new byte[fs.Length];
			fs.Read(data, 0, (int)fs.Length);
			fs.Close();

			SetAttachmentData(data);
			Encoding = TransferEncodings.Base64;

			this.FileName = Path.GetFileName(FileName);
			ContentType = GetContentTypeForFileName(FileName);
		}

		public virtual String GetBodyInString()
		{
			return GetBodyInString(Charset);
		}

		protected virtual String GetBodyInString(Encoding Charset)
		{
			// The Charset property is never null, but this overload can be called with null.
			if(Charset == null) return Belririo.Convert.ByteArray2String(GetAttachmentData());
			return Charset.GetString(GetAttachmentData());
		}

		public virtual String GetBodyInStringInEncoding(Encoding oEncoding)
		{
			return GetBodyInStringInEncoding(oEncoding, Charset);
		}

		public virtual String GetBodyInStringInEncoding(Encoding oEncoding, Encoding Charset)
		{
			if(Charset == null) return oEncoding.GetString(GetAttachmentData());
			// The bytes are converted from Charset to oEncoding and then read with oEncoding; a
			// null Charset reads the raw bytes directly with oEncoding.
			return oEncoding.GetString(System.Text.Encoding.Convert(Charset, oEncoding, GetAttachmentData()));
		}

		public virtual void SetBodyFromString(String Body)
		{
			SetBodyFromString(Body, Charset);
		}

		/// <summary>
		/// A string body always marks the attachment as inline. A null Charset stores null, which
		/// the property setter turns into ASCII.
		/// </summary>
		public virtual void SetBodyFromString(String Body, Encoding Charset)
		{
			if(Charset == null)
				SetAttachmentData(Belririo.Convert.String2ByteArray(Body));  
			else
				SetAttachmentData(Charset.GetBytes(Body));
			
			this.Charset = Charset;

			Inline = true;
		}

		/// <summary>
		/// Headers go out in the order Content-Type, Content-Transfer-Encoding,
		/// Content-Disposition, then a CRLF and the body.
		/// </summary>
		public override ByteArrayCollection BuildSource(BuildStruct BuildingParameters)
		{
			ContentTypeMailHeaderField ctheader = new ContentTypeMailHeaderField();
			ctheader.MailPartContentType = (ContentType == null) ? "application/unknown" : ContentType;
			// ASCII is treated as the default and no charset parameter is written for it.
			if(Charset != null && !Charset.Equals(System.Text.Encoding.ASCII))
				ctheader.MailPartCharset = Charset;

			ContentTransferEncodingMailHeaderField etheader = new ContentTransferEncodingMailHeaderField();
			etheader.MailPartTransferEncoding = Encoding;

			ContentDispositionMailHeaderField cdheader = new ContentDispositionMailHeaderField();
			cdheader.MailPartContentDisposition = Inline ? "inline" : "attachment";
			if(!Tools.IsEmpty(FileName)) cdheader.MailPartFileName = FileName;

			ByteArrayCollection BuiltMail = new ByteArrayCollection();

			BuiltMail.Add(ctheader.Build());
			BuiltMail.Add(etheader.Build());
			BuiltMail.Add(cdheader.Build());

			BuiltMail.Add(new byte[]{13, 10});

			switch(Encoding)
			{
				case TransferEncodings.Base64:
					BuiltMail.Add(RFCCodes.EncodeBase64(GetAttachmentData()));
					break;
				case TransferEncodings.QuotedPrintable:
					BuiltMail.Add(RFCCodes.EncodeQuotedPrintable(GetAttachmentData()));
					break;
				// Other encodings, such as 7bit, 8bit and binary, write the bytes unchanged.
				default:
					BuiltMail.Add(GetAttachmentData());
					break;
			}
			return BuiltMail;
		}

		/// <summary>
		/// Looks up the extension under the Windows registry's classes root. Any failure, such as a
		/// missing key or value, leaves application/unknown.
		/// </summary>
		public static string GetContentTypeForFileName(string FileName)
		{
			string result = "application/unknown";

			try
			{
				result = Registry.ClassesRoot.OpenSubKey(Path.GetExtension(FileName)).GetValue("Content Type").ToString();
			} catch { }
			
			return result;
		}

		#endregion
		#region [ Multipart alternative support ]
		/// <summary>
		/// Alternatives in the same container share the container's hash code; -1 means the
		/// attachment has no alternative-container father.
		/// </summary>
		public int AlternativeGroupID()
		{
			if(Father == null || !(Father is AlternativeAttachmentsContainer)) return -1;

			return Father.GetHashCode();
		}

		public AttachmentCollection GetAlternativeAttachmentsInSameGroup()
		{
			if(Father == null || !(Father is AlternativeAttachmentsContainer))
				return new AttachmentCollection();

			// The result includes this attachment itself, as it is one of the container's
			// descendant attachments.
			return Father.GetDescendantAttachments();
		}
		#endregion
		#region [ Overrides ]
		public override AttachmentsTreeNodeCollection GetSons()
		{
			return new AttachmentsTreeNodeCollection();
		}

		public override bool DisconnectSon(AttachmentsTreeNode Son)
		{
			return false;
		}

		public override void DestroySubtree(){}

		protected override bool HasContentType(string ContentType)
		{
			if(this.ContentType == null) return false;

			return this.ContentType.ToLower().Equals(ContentType.ToLower());
		}

		/// <summary>
		/// A null or empty list is accepted, so generic code can clear children on a leaf.
		/// </summary>
		public override void SetSons(params AttachmentsTreeNode[] Sons)
		{
			if(Sons != null && Sons.Length > 0) 
				throw new ArgumentException("Cannot assign sons to a node typed as an Attachment!");
		}

		public override string ToString()
		{
			return Tools.IsEmpty(FileName) ? "" : FileName;
		}

		/// <summary>
		/// The copy shares the source part and the data array with this attachment, and its Father
		/// stays null.
		/// </summary>
		public override AttachmentsTreeNode Clone()
		{
			Attachment Copy = new Attachment();

			Copy.m_oSource = m_oSource;
			Copy.m_eSourceEncoding = m_eSourceEncoding;
			Copy.m_aData = m_aData;
			Copy.m_strContentType = m_strContentType;
			Copy.m_eEncoding = m_eEncoding;
			Copy.m_oCharset = m_oCharset;
			Copy.m_strFileName = m_strFileName;
			Copy.m_bInline = m_bInline;	

			return Copy;
		}
		#endregion
	}
}
