/*
 * Declares the engine's shared enums, SMTP credential struct, container interfaces and a delegate
 * that computes a DateTime from a Hashtable. Several enums give explicit numbers, so their stored
 * values matter: some are bit flags and one is an ordered permission scale.
 */
using System;
using System.Collections;
using Belririo.SecureMail;
using Belririo.IO;

namespace Belririo.AML.Engine
{
	//==========================================================================
	public enum DigestFrequency
	{
		Daily,
		/// <summary>
		/// Numbering is explicit: Daily is 0, the weekdays run 1 (Monday) through 7 (Sunday), and
		/// OnWeekdays takes 8 so it cannot clash with any single day.
		/// </summary>
		OnWeekdays = 8,
		Monday = 1,
		Tuesday,
		Wednesday,
		Thursday,
		Friday,
		Saturday,
		Sunday
	} //enum
	//==========================================================================
	public enum SubscribeMethod
	{
		Direct,
		Digest,
		Adaptive,
		NoMails	
	} //enum
	//==========================================================================
	public struct SMTPSettings
	{
		//**********************************************************************
		public string Server;
		public string Login;
		public string Password;
		//**********************************************************************
	} //struct
	//==========================================================================
	public enum EncryptingModes
	{
		Never,
		IfPossible,
		Always
	} //enum
	//==========================================================================
	public enum SigningModes
	{
		Never,
		IfPossible,
		IfSignedBySender,
		Always
	} //enum
	//==========================================================================
	public enum MessageType
	{
		NotSet,
		Email,
		Web
	} //enum
	//==========================================================================
	[Flags]
	public enum AuthenticationMethod
	{
		/// <summary>
		/// Each authentication method occupies its own bit, so a combination such as EmailAddress |
		/// ResentCode is 0x03 and can be tested with HasFlag.
		/// </summary>
		None		= 0x00,
		SMIMESignature	= 0x04,
		ResentCode	= 0x02,
		EmailAddress 	= 0x01
	} //enum
	//==========================================================================
	[Flags]
		public enum ListMembersHierarchy
	{
		/// <summary>
		/// The additions work out to powers of two: Anyone 0, Subscriber 1, Moderator 2, Supervisor
		/// 4, Admin 8, so the roles can be combined as flags.
		/// </summary>
		Anyone = 0x00,
		Subscriber = Anyone + 1,
		Moderator = Subscriber + 1,
		Supervisor = Moderator + 2,
		Admin = Supervisor + 4
	} //enum
	//==========================================================================
	public enum ListPermission
	{
		/// <summary>
		/// Values form an ordered scale from Forbidden (-20) up to Moderator (20), so permissions
		/// can be compared numerically, with Regular at 0.
		/// </summary>
		Forbidden = -20,
		AlwaysModerated = -10,
		Regular = 0,
		NeverModerated = 10,
		Moderator = 20
	}
	//==========================================================================
	internal interface IListContainer
	{
		List List{get;}
	} //IListContainer
	//**************************************************************************
	internal interface IMessageContainer
	{
		Message Message{get;}
	} //IMessageContainer
	//==========================================================================
	internal delegate DateTime NextDelegate(Hashtable oTable);
} //Namespace
