/*
 * Stores and reloads the source bytes of a message under that message's ID, keeping one cached
 * source object per message. MessageSource handles the database columns and the cache key, and
 * picks the concrete source class from the message type. EmailSource keeps the mail both as bytes
 * and as a parsed Mail tree; either one is rebuilt lazily from the other. When constructed from
 * new mail, it also writes a sending copy in which 8-bit parts are re-encoded.
 */
using System;
using Belririo.AML.Engine;
using Belririo.SecureMail;
using Belririo.SecureMail.Tree;

namespace Belririo
{
	namespace AML
	{
		namespace Engine
		{
			public abstract class MessageSource : Cached, IMessageContainer
			{
				protected abstract byte[] Serialize();
				protected abstract void Deserialize(byte[] aSource);

				protected MessageSource(int nID)
					: this(nID, false)
				{
				}

				private int m_nID = -1;

				/// <summary>
				/// Deserialize runs before m_nID is assigned, so an override must not rely on ID.
				/// </summary>
				protected MessageSource(int nID, bool bLoad)
				{
					if (bLoad)
					{
						Deserialize(AML.Database.GetMessageSource(nID));
					}
					m_nID = nID;
				}

				/// <summary>
				/// Tries the cache first, keyed by "MessageSource" and the message ID. Otherwise it
				/// loads the stored bytes through the subclass that matches the message type; any
				/// other type throws.
				/// </summary>
				public static MessageSource GetSourceFor(Message oMessage)
				{
					MessageSource oSource = null;
					if ((oSource = (MessageSource)Cached.FindInCache("MessageSource", oMessage.ID.ToString())) == null)
					{
						switch (oMessage.Type)
						{
							case MessageType.Email:
								oSource = new EmailSource(oMessage.ID);
								break;
							case MessageType.Web:
								oSource = new WebMessageSource(oMessage.ID);
								break;
							default:
								throw new ArgumentException("Requested message source has" 
									+ " unknown format - " + oMessage.Type);
						}
					}
					return oSource;
				}

				/// <summary>
				/// Writes Serialize() into the message row's Source column. It throws when
				/// ChangeMember reports that no row with this ID was changed.
				/// </summary>
				protected void Save()
				{
					if (!AML.Database.ChangeMember(Tables.Message,
						m_nID, "Source", Serialize()))
					{
						throw new ArgumentException("The ID of source is invalid = " + m_nID.ToString());
					}
				}

				public Message Message
				{
					get
					{
						return Message.GetMessage(m_nID);
					}
				}

				protected int ID
				{
					get
					{
						return m_nID;
					}
				}

				public static byte[] GetSourceForSending(int m_nID)
				{
					return AML.Database.GetMessageSourceForSending(m_nID);
				}

				protected bool SetSourceForSending(byte[] aSource)
				{
					return AML.Database.ChangeMember(Tables.Message,
						m_nID, "SourceSend", aSource);
				}

				#region Cached dependencies
				protected override string ItemID
				{
					get {return ID.ToString();}
				}

				protected override string TableID
				{
					get{return "MessageSource";}
				}
				#endregion

			}

			public class EmailSource : MessageSource
			{
				private Mail m_oMail = null;
				private byte[] m_aSource = null;

				/// <summary>
				/// Saves the original bytes first, so the stored Source stays unchanged. It then
				/// parses them, switches 8-bit parts to Base64 in the parsed tree only, and stores
				/// the rebuilt tree, without S/MIME nodes, as the sending copy.
				/// </summary>
				public EmailSource(Message oMessage, byte[] aSource) : base (oMessage.ID)
				{
					m_aSource = aSource;
					Save();

					BuildStruct sStructConsole;
					sStructConsole = new BuildStruct();
					sStructConsole.IgnoreSMIMENodes = true;

					foreach (Attachment oPart in Mail.GetAttachments())
					{
						if (oPart.Encoding == TransferEncodings.Bit8)
						{
							oPart.Encoding = TransferEncodings.Base64;
						}
					}

					SetSourceForSending(Mail.Root.BuildSource(sStructConsole).Join());
				}

				internal EmailSource(int nID) : base(nID, true)
				{
				}

				public static EmailSource GetEmailSourceFor(Message oMessage)
				{
					return (EmailSource)GetSourceFor(oMessage);
				}

				/// <summary>
				/// Going through the Source setter also discards any parsed Mail.
				/// </summary>
				protected override void Deserialize(byte[] aSource)
				{
					Source = aSource;
				}

				protected override byte[] Serialize()
				{
					return Source;
				}

				/// <summary>
				/// Replaces the parsed tree but keeps m_aSource, so the bytes still reflect the
				/// earlier source until Build runs.
				/// </summary>
				public void Parse(ParseStruct sParsingParameters)
				{
					m_oMail = new Mail(m_aSource, sParsingParameters);
				}

				/// <summary>
				/// Needs a parsed Mail from Parse or the Mail property; it then overwrites the
				/// bytes with the rebuilt source.
				/// </summary>
				public void Build(BuildStruct sBuildingParameters)
				{
					if (m_oMail == null)
					{
						throw new Exception("EmailSource didn't created");
					}
					else
					{
						m_aSource = m_oMail.BuildSource(sBuildingParameters);
					}
				}

				/// <summary>
				/// Only one form has to be present: the getter rebuilds bytes from the parsed Mail
				/// when the bytes are missing, and returns null when neither form exists.
				/// </summary>
				public byte[] Source
				{
					get
					{
						if (m_aSource == null)
						{
							if (m_oMail == null)
							{
								return null;
							}
							else
							{
								m_aSource = m_oMail.BuildSource();
							}
						}
						return m_aSource;
					}
					// Setting new bytes drops the parsed tree so the two forms cannot disagree.
					// Assigning the same array reference is a no-op.
					set
					{
						// If we changed nothing
						if ((m_aSource != null) && (m_aSource == value))
							return;
						m_aSource = value;
						m_oMail = null;
					}
				}

				/// <summary>
				/// Parses the bytes on first use. Setting a Mail drops the bytes, which the Source
				/// getter later rebuilds from it.
				/// </summary>
				public Mail Mail
				{
					get
					{
						if (m_oMail == null)
						{
							if (m_aSource == null)
								return null;
							m_oMail = new Mail(m_aSource);
						}
						return m_oMail;
					}
					set
					{
						if ((m_oMail != null) && (m_oMail == value))
							return;
						m_oMail = value;
						m_aSource = null;
					}
				}
			}
		}
	}
}
