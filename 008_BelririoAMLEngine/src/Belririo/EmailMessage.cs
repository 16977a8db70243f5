/*
 * Turns raw email bytes into a stored message, or returns the stored message that already has the
 * same Message-ID, and renders the mail's inline text parts as HTML or plain text. Build reads
 * only the header to get the Message-ID, then, under a static lock, either finds the existing
 * message or runs the constructor. The constructor hands the bytes to an EmailSource, links the
 * sender, and records encryption, signature, authentication, size, subject and Message-ID. Later
 * reads go through the EmailSource cached for this message's ID.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Security.Cryptography;
using Belririo.SecureMail;
using Belririo.SecureMail.Tree;
using System.Text.RegularExpressions;

namespace Belririo
{
	namespace AML
	{
		namespace Engine
		{
			/// <summary>
			/// Summary description for Email.
			/// </summary>
			public class EmailMessage : Message
			{
				internal EmailMessage(Hashtable oTable) : 
					base(oTable)
				{
				}
	
				#region Parse building

				/// <summary>
				/// Captures the text between the first pair of angle brackets, e.g.
				/// "&lt;abc@host&gt;" gives "abc@host".
				/// </summary>
				private static Regex MessageIDParser = new Regex(
					@"<(?<MessageID>[^<>]*)>", 
					RegexOptions.Compiled);

				/// <summary>
				/// The implicit base call creates a new message row first, so ID is valid here. The
				/// EmailSource saves the raw bytes under that ID before any of the fields below are
				/// written.
				/// </summary>
				protected EmailMessage(byte[] aMessageSource)
				{
					EmailSource oSource = new EmailSource(this, aMessageSource);
				
					// This may yield null; SetSender then leaves the sender unset, and the null
					// also selects the None authentication branch below.
					Member oPerson = Member.FindOrCreateByEmail(oSource.Mail.From);

					SetSender(oPerson);
					
					SetEncryptionState(oSource.Mail.StateOfWholeEmailEncryption());
					SetSMIMESignatureState(oSource.Mail.StateOfWholeEmailSignature());

					// Authentication is chosen by priority: a valid S/MIME signature gives
					// SMIMESignature plus EmailAddress, a known sender gives EmailAddress alone,
					// and anything else gives None.
					if (SMIMESignatureState == StateOfSignature.OK)
					{
						SetAuthenticationMethod(AuthenticationMethod.SMIMESignature | AuthenticationMethod.EmailAddress);
					}
					else if (oPerson != null )
					{
						SetAuthenticationMethod(AuthenticationMethod.EmailAddress);
					}
					else
					{
						SetAuthenticationMethod(AuthenticationMethod.None);
					}

					SetType(MessageType.Email);
					SetSize(aMessageSource.Length);
					if (oSource.Mail.Subject != null)
					{
						SetSubject(oSource.Mail.Subject);
					}
					if (!Tools.IsEmpty(oSource.Mail.MessageID))
					{
						SetMID(oSource.Mail.MessageID);
					}

					AddToCache();
				}

				private static object m_oBuildLock = new object();

				public static EmailMessage Build(byte[] aMessageSource)
				{
					MailHeaderFieldCollection oRetHeader = MailHeaderFieldCollection.ParseHeader(new MailPart(aMessageSource));

					string strMID = null;
					// A missing or malformed Message-ID header is swallowed and leaves strMID null
					// or empty. Such mail is never matched and always becomes a new message.
					try
					{
						strMID = MessageIDParser.Match(oRetHeader.Find("Message-ID").Body).Groups["MessageID"].Value;
					}
					catch(Exception){}

					EmailMessage oMessage = null;

					// One at a time: two copies of one Message-ID must not both be stored, and the MID index is unique.
					lock (m_oBuildLock)
					{
					if (!Tools.IsEmpty(strMID))
					{
						oMessage = (EmailMessage)Message.FindMessageByMID(strMID);					
					}
	
					if (oMessage == null)
					{
						oMessage = new EmailMessage(aMessageSource);
					}
					}
				
					return oMessage;
				}
				#endregion

				#region Main outer interface

				/// <summary>
				/// Walks every inline text/html or text/plain attachment in order. Within an
				/// alternative container, the part in the other format is skipped when the
				/// container also holds the wanted format. Example: with bInHTML true and a
				/// container holding both, the plain part is skipped and the HTML part is kept; if
				/// the container holds only plain text, that part is kept and converted.
				/// </summary>
				public override void GetText(bool bInHTML, StringBuilder oOutput)
				{
					bool bFirstAttachment = true;
					bool bAttachmentIsHTML;
			
					foreach(Attachment oAttachment in Source.Mail.GetAttachments())
					{
						if (oAttachment.Inline
							&& (oAttachment.ContentType.ToLower().Equals("text/html")
								|| oAttachment.ContentType.ToLower().Equals("text/plain")))
						{
							bAttachmentIsHTML = oAttachment.ContentType.ToLower().Equals("text/html");

							if (!((oAttachment.Father is AlternativeAttachmentsContainer)
								&& (bAttachmentIsHTML ^ bInHTML)
								&& ((bInHTML
									&& ((oAttachment.Father as AlternativeAttachmentsContainer)
									["text/html"] != null))
									|| (!bInHTML
										&& ((oAttachment.Father as AlternativeAttachmentsContainer)
										["text/plain"] != null)))))
							{
								if (bInHTML)
								{
									// Each part after the first is separated from the one before:
									// in HTML by a rule plus the escaped file name when there is
									// one, and in text by the file name padded to 50 characters
									// with '-'.
									if (!bFirstAttachment)
									{
										oOutput.Append("<hr width=\"100%\">");
										if (!Tools.IsEmpty(oAttachment.FileName))
										{
											oOutput.Append("<i>" + SecurityElement.Escape(oAttachment.FileName) + "</i><br>");
										}
									}
									else
									{
										bFirstAttachment = false;
									}
									// HTML bodies pass through the tag filter in InsertSafeParts
									// instead of being copied as they are.
									if (bAttachmentIsHTML)
										InsertSafeParts(oAttachment.GetBodyInStringInEncoding(Encoding.UTF8),
											oOutput);
									else
										oOutput.Append(Convert.Txt2Html(oAttachment.GetBodyInStringInEncoding(Encoding.UTF8)));
								}
								else
								{
									if (!bFirstAttachment)
									{
										oOutput.Append((oAttachment.FileName == null
											? "".PadRight(50, '-')
											:oAttachment.FileName.PadRight(50, '-')));
									}
									else
									{
										bFirstAttachment = false;
									}
									if (bAttachmentIsHTML)
										oOutput.Append(Convert.Html2Txt(oAttachment.GetBodyInStringInEncoding(Encoding.UTF8)));
								else
									oOutput.Append(oAttachment.GetBodyInStringInEncoding(Encoding.UTF8));
								}
							}
						}
					}
				}

				#endregion

				#region Properties

				/// <summary>
				/// Holds one entry per attachment in attachment order, so an attachment without a
				/// name contributes a null entry.
				/// </summary>
				public override StringCollection AttachmentsNames
				{
					get
					{
						StringCollection oRetStrings = new StringCollection();
						foreach(Attachment oAttachment in Source.Mail.GetAttachments())
						{
							oRetStrings.Add(oAttachment.FileName);
						}
						return oRetStrings;
					}
				}

				public override StringCollection AttachmentsExtensions
				{
					get
					{
						StringCollection oRetStrings = new StringCollection();
						foreach(Attachment oAttachment in Source.Mail.GetAttachments())
						{
							// Path.GetExtension returns null for a null name and an empty string
							// for a name without an extension.
							oRetStrings.Add(Path.GetExtension(oAttachment.FileName));
						}
						return oRetStrings;
					}
				}

				/// <summary>
				/// Looked up on every access, so it comes from the cache or is reloaded from the
				/// database.
				/// </summary>
				private EmailSource Source
				{
					get
					{
						return EmailSource.GetEmailSourceFor(this);
					}
				}

				#endregion
			}
		}
	}
}
