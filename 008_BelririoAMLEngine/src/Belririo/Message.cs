/*
 * Base for stored messages of any type: it loads and caches a message's fields from a database
 * row, and every setter writes the column before the field. The static lookups check the cache,
 * then build an EmailMessage or WebMessage from the row's TYPE. ProcessIncomingCommand validates
 * every command before running any of them. InsertSafeParts filters HTML against a tag list loaded
 * once from a file next to the application.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using Belririo.AML.Engine.Commands;
using Belririo.SecureMail;
using Belririo.SecureMail.Tree;
using System.Text.RegularExpressions;

namespace Belririo
{
	namespace AML
	{
		namespace Engine
		{
			public abstract class Message :
			Cached, IMessageContainer
			{
				private int m_nID = -1;
				private AuthenticationMethod m_eAuthenticationMethods = AuthenticationMethod.None;
				private StateOfEncryption m_eEncryptionState = StateOfEncryption.NotParsed;
				private int m_nSender = -1;
				private MessageType m_eType = MessageType.NotSet;
				private StateOfSignature m_eSMIMESignatureState = StateOfSignature.NotParsed;
				private DateTime m_dCreated = DateTime.MinValue;
				private int m_nSize = -1;
				private string m_strSubject = null;
				private bool m_bSuccessfulPosted = false;

				protected Message()
				{
					Init(AML.Database.CreateMessage());
				}
				
				protected Message(Hashtable oTable)
				{
					Init(oTable);
				}

				#region HTML processing
				private static Hashtable m_oHTMLTransforms;
				private static Regex HTMLTokens;
				/// <summary>
				/// Matches inline event-handler attributes such as onclick= and "script:" links,
				/// ignoring case.
				/// </summary>
				private static Regex UnsafeAttributes = new Regex(@"\son[a-z]*\s*=|script\s*:", RegexOptions.IgnoreCase);

				/// <summary>
				/// Reads only the first line of the HTMLSafeTags file as comma-separated names,
				/// lowercased and trimmed. If the file cannot be read, the table stays empty and
				/// InsertSafeParts drops every tag and entity.
				/// </summary>
				static Message()
				{
					m_oHTMLTransforms = new Hashtable();
					// A token is either a tag, whose Tag group is the name made of letters and '!'
					// after '<' or '</', or an entity, whose Tag group is the whole "&...;" text.
					// Entities are therefore allowed only when listed in full, such as "&amp;".
					HTMLTokens = new Regex(@"(</{0,1}(?<Tag>[!a-zA-Z]*)[^>]*>|(?<Tag>\&[^;]*;))",
					RegexOptions.Multiline | RegexOptions.Compiled);

					try
					{
						StreamReader oMainFile = File.OpenText(AML.ApplicationPath + @"HTMLSafeTags");
						foreach(string strToken in oMainFile.ReadLine().Split(new char[] {','}))
						{
							m_oHTMLTransforms[strToken.ToLower().Trim()] = 1;
						}
						oMainFile.Close();
					}
					catch{}
				}
				#endregion

				public abstract void GetText(bool bInHTML, 
					StringBuilder oOutput);
				public abstract StringCollection AttachmentsNames
				{
					get;
				}
				public abstract StringCollection AttachmentsExtensions
				{
					get;
				}

				private void Init(int nID)
				{
					Init(AML.Database.GetMessageInfo(nID));
				}

				protected void Init(Hashtable oMembers)
				{
					m_nID = (int)oMembers["ID"];
					m_eAuthenticationMethods = (AuthenticationMethod)oMembers["AUTHENTIC"];
					m_eSMIMESignatureState = (StateOfSignature)oMembers["SMIMESIG"];
					m_eEncryptionState = (StateOfEncryption)oMembers["ENCRYPTION"];
					m_dCreated = (DateTime)oMembers["CREATED"];
					m_nSize = (int)oMembers["SIZE"];
					m_bSuccessfulPosted = (bool)oMembers["SUCCPOSTED"];
					m_nSender = (int)oMembers["SENDER"];
					m_eType = (MessageType)oMembers["TYPE"];
					m_strSubject = (string)oMembers["SUBJECT"];					
									
					AddToCache();
				}

				/// <summary>
				/// Cache first, then the database. A missing row throws MessageNotFoundException,
				/// whereas FindMessageByMID returns null when nothing matches.
				/// </summary>
				public static Message GetMessage(int nID)
				{
					Message oRetMessage = (Message)FindInCache("Message", nID.ToString());
					if (oRetMessage == null)
					{
						Hashtable oHash;
						if ((oHash = AML.Database.GetMessageInfo(nID)) != null)
						{
							oRetMessage = BuildMessage(oHash);
							return oRetMessage;
						}
						else
							throw new MessageNotFoundException(nID);
					}
					else
						return oRetMessage;
				}

				public static Message FindMessageByMID(string strMID)
				{
					Message oRetMessage = null;
					Hashtable oHash = AML.Database.FindMessageForMID(strMID);
					if (oHash != null)
					{
						oRetMessage = (Message)FindInCache("Message", oHash["ID"].ToString());
						if (oRetMessage == null)
						{
							oRetMessage = BuildMessage(oHash);
							return oRetMessage;
						}
					}
					return oRetMessage;
				}

				private static Message BuildMessage(Hashtable oTable)
				{
					Message oMessage = null;
					switch ((MessageType)oTable["TYPE"])
					{
						case MessageType.Email:
							oMessage = new EmailMessage(oTable);
							break;

						case MessageType.Web:
							oMessage = new WebMessage(oTable);
							break;
						default:
							throw new ArgumentException("Requested message has unknown format - " + (MessageType)oTable["TYPE"]);
					}
					return oMessage;
				}

				/// <summary>
				/// When a waybill for this message already exists, creating one raises
				/// UniqueException and the existing waybill is returned instead.
				/// </summary>
				public MessageWaybill BuildMessageWaybill()
				{
					try
					{
						return new MessageWaybill(this);
					}
					catch (UniqueException)
					{
						return MessageWaybill.GetWaybill(ID);
					}
				}

				/// <summary>
				/// Nothing runs unless every command validates. Any command that fails with None
				/// aborts silently. A command that fails needing a method stronger than
				/// EmailAddress is remembered, keeping the strongest one. It is then reported to
				/// the sender instead of running the commands, and ResentCode gets its own report
				/// type. The comparisons rely on the numeric order of AuthenticationMethod.
				/// </summary>
				internal void ProcessIncomingCommand(List[] aLists)
				{
					CommandCollection oCommands = CommandCollection.Parse(this, aLists);
					if (oCommands == null)
					{
						return;
					}

					AuthenticationMethod eIncomleteAuthMethod = AuthenticationMethod.EmailAddress;
					AuthenticationMethod eAuthMethod = AuthenticationMethod.None;

					Command oIncomleteCommand = null;

					foreach (Command oCommand in oCommands)
					{
						if (!oCommand.Validate(out eAuthMethod))
						{
							if (eAuthMethod > eIncomleteAuthMethod)
							{
								eIncomleteAuthMethod = eAuthMethod;
								oIncomleteCommand = oCommand;
							}
							else if (eAuthMethod == AuthenticationMethod.None)
							{
								return;
							}
						}
					}

					if (oIncomleteCommand != null)
					{
						if (eIncomleteAuthMethod == AuthenticationMethod.ResentCode)
							Transmitter.NewReport(Transmitter.ReportType.CommandAuthenticationByResendCodeRequired, Sender.MainEmailAddress, oIncomleteCommand, eIncomleteAuthMethod, oCommands, this);
						else
							Transmitter.NewReport(Transmitter.ReportType.CommandAuthenticationFailed, Sender.MainEmailAddress, oIncomleteCommand, eIncomleteAuthMethod, oCommands, this);
					}
					else
					{
						foreach (Command oCommand in oCommands)
						{
							oCommand.DoIt();
						}
					}
				}

				/// <summary>
				/// Text between tokens is copied unchanged, and unlisted tags or entities are
				/// dropped while their surrounding text is kept. Example: with "b" listed, "&lt;b
				/// onclick=x&gt;hi&lt;/b&gt;" becomes "&lt;b&gt;hi&lt;/b&gt;"; without it, just
				/// "hi".
				/// </summary>
				static protected void InsertSafeParts(string strHTMLCode, StringBuilder oOutput)
				{
					int nLastPresedPosition = 0;
					foreach(Match oTokenProp in
						HTMLTokens.Matches(strHTMLCode))
					{
						oOutput.Append(strHTMLCode.Substring(nLastPresedPosition , oTokenProp.Index - nLastPresedPosition));
						nLastPresedPosition = oTokenProp.Index + oTokenProp.Length;
						// Only the tag name is looked up; an allowed tag whose attributes carry an
						// event handler or a script link is written without its attributes.
						if (m_oHTMLTransforms[oTokenProp.Groups["Tag"].Value.ToLower()] != null)
						{
							if (oTokenProp.Value.StartsWith("<") && UnsafeAttributes.IsMatch(oTokenProp.Value))
							{
								oOutput.Append(oTokenProp.Value.StartsWith("</") ? "</" : "<");
								oOutput.Append(oTokenProp.Groups["Tag"].Value).Append('>');
							}
							else
							{
								oOutput.Append(oTokenProp.Value);
							}
						}
					}

					// Copies the text after the last token, or the whole input when there were no
					// tokens.
					if (nLastPresedPosition < strHTMLCode.Length)
					{
						oOutput.Append(strHTMLCode.Substring(nLastPresedPosition, strHTMLCode.Length - nLastPresedPosition));
					}
				}

				#region Set property

				/// <summary>
				/// The method only ever raises the stored value, using the enum's numeric order. An
				/// equal or lower value leaves it unchanged.
				/// </summary>
				internal void PowerAuthenticationMethods(AuthenticationMethod eMethods)
				{
					if (eMethods > AuthenticationMethods)
						SetAuthenticationMethod(eMethods);
				}

				protected void SetAuthenticationMethod(AuthenticationMethod eMethods)
				{
					lock (this)
					{
						AML.Database.ChangeMember(Tables.Message,
							ID, "Authentic", ((int)eMethods).ToString());
						m_eAuthenticationMethods = eMethods;
					}
				}

				/// <summary>
				/// Only the database column is written; no field keeps the MID in memory.
				/// </summary>
				protected void SetMID(string strMID)
				{
					lock (this)
					{
						AML.Database.ChangeMember(Tables.Message, ID, "MID", strMID);
					}
				}

				protected void SetSMIMESignatureState(StateOfSignature eState)
				{
					lock (this)
					{
						AML.Database.ChangeMember(Tables.Message, ID, "SMIMESig", ((int)eState).ToString());
						m_eSMIMESignatureState = eState;
					}
				}

				protected void SetEncryptionState(StateOfEncryption eState)
				{
					lock (this)
					{
						AML.Database.ChangeMember(Tables.Message, ID, "Encryption", ((int)eState).ToString());
						m_eEncryptionState = eState;
					}
				}

				protected void SetSender(Member oSender)
				{
					lock (this)
					{
						// oSender can be NULL.
						if (oSender != null)
						{
							AML.Database.ChangeMember(Tables.Message, ID, "Sender", oSender.ID);
							m_nSender = oSender.ID;
						}
					}
				}

				protected void SetType(MessageType eType)
				{
					lock (this)
					{
						AML.Database.ChangeMember(Tables.Message, ID, "Type", ((int)eType).ToString());
						m_eType = eType;
					}
				}

				protected void SetSize(int nSize)
				{
					lock (this)
					{
						AML.Database.ChangeMember(Tables.Message, ID, "Size", nSize);
						m_nSize = nSize;
					}
				}

				protected void SetSubject(string strSubject)
				{
					lock (this)
					{
						if (strSubject == null)
							strSubject = "";
						AML.Database.ChangeMember(Tables.Message, ID, "Subject", strSubject);
						m_strSubject = strSubject;
					}
				}

				/// <summary>
				/// Acts only when the value changes. It then moves the sender's successful-post
				/// count by one in step: false to true increments it, and true to false decrements
				/// it.
				/// </summary>
				protected void SetSuccessfulPosted(bool bSuccessfulPosted)
				{
					lock (this)
					{
						if (m_bSuccessfulPosted ^ bSuccessfulPosted)
						{
							if (m_bSuccessfulPosted)
							{
								Sender.DecreaseSuccessfulPosts();
							}
							else
							{
								Sender.IncreaseSuccessfulPosts();
							}
							AML.Database.ChangeMember(Tables.Message, ID, "SuccPosted", bSuccessfulPosted);
							m_bSuccessfulPosted = bSuccessfulPosted;
						}
					}
				}

				#endregion

				#region Get property

				public int ID
				{
					get{return m_nID;}
				}

				public StateOfEncryption EncryptionState
				{
					get{return m_eEncryptionState;}
				}

				public AuthenticationMethod AuthenticationMethods
				{
					get{ return m_eAuthenticationMethods;}
				}

				public StateOfSignature SMIMESignatureState
				{
					get{ return m_eSMIMESignatureState;}
				}

				public Member Sender
				{
					get
					{
						// An ID of zero or below means no sender was recorded, e.g. when SetSender
						// got null.
						if (m_nSender <= 0)
							return null;
						return Member.GetMember(m_nSender);
					}
				}

				public MessageType Type
				{
					get{return m_eType;}
				}

				public DateTime Created
				{
					get{return m_dCreated;}
				}

				public int Size
				{
					get{ return m_nSize;}
				}

				public string Subject
				{
					get{return m_strSubject;}
				}

				public bool IsCommand
				{
					get
					{
						return CommandCollection.IsCommand(this);
					}
				}

				#endregion

				#region Cached dependencies

				protected override string ItemID
				{
					get {return ID.ToString();}
				}

				protected override string TableID
				{
					get{return "Message";}
				}

				#endregion

				#region IMessageContainer implementation

				Message IMessageContainer.Message
				{
					get
					{
						return this;
					}
				}

#endregion
			}
		}
	}
}
