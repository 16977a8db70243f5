/*
 * Declares a managed wrapper for a COM mail class. When the class is instantiated, the runtime
 * creates the registered COM object and forwards every method call to it through interop, so no
 * member here has a managed body. Late-bound callers reach each member by its DispId, and events
 * come from the listed source interface. The Create and Send groups take the same sender,
 * recipient, subject, body and attachment strings.
 */
namespace QuaviTia
{

	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The Guid is the CLSID the runtime activates on new. ComImport with no class interface means
	/// callers use only the implemented interfaces. The event source list is written in the
	/// double-null-terminated form the attribute expects.
	/// </summary>
	[Guid("0C62D803-DE43-4B3D-B259-00AB7AA46B84")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces("QuaviTia._IwodSmtpComEvents\0\0")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComImport]
	public class solmenixSmtpComClass : IwodSmtpCom, solmenixSmtpCom, _IwodSmtpComEvents_Event
	{
		/// <summary>
		/// -552 is the standard dispatch id for an About box, so hosts can invoke it without a
		/// custom id.
		/// </summary>
		[DispId(-552)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void About();
		/// <summary>
		/// InternalCall with the Runtime code type leaves the body to the interop layer. Changing
		/// these attributes or the DispIds breaks dispatch to the COM object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(1)]
		public virtual extern void Connect();
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void Disconnect();
		[DispId(14)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void SendMessage();
		[DispId(13)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void Reset();
		/// <summary>
		/// Address crosses as a BSTR. Timeout is a 16-bit short, so values above 32767 cannot be
		/// passed. ID is marshalled as a VARIANT and may be omitted by callers.
		/// </summary>
		[DispId(22)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void QueryDNS(DnsQueryTypes Type, [MarshalAs(UnmanagedType.BStr)] string Address, short Timeout, [Optional, MarshalAs(UnmanagedType.Struct), In] object ID);
		/// <summary>
		/// DispIds 26 to 29 are the Create methods and 30 to 33 the Send methods, with matching
		/// parameter lists in the same order. Each string is passed as a BSTR.
		/// </summary>
		[DispId(26)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void CreateSimple([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string Text);
		[DispId(27)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void CreateTextHtml([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string PlainText, [MarshalAs(UnmanagedType.BStr)] string HTMLText);
		[DispId(28)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void CreateSimpleAttachment([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string Text, [MarshalAs(UnmanagedType.BStr)] string Attachment);
		[DispId(29)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void CreateTextHtmlAttachment([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string PlainText, [MarshalAs(UnmanagedType.BStr)] string HTMLText, [MarshalAs(UnmanagedType.BStr)] string Attachment);
		[DispId(30)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void SendSimple([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string Text);
		[DispId(31)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void SendTextHtml([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string PlainText, [MarshalAs(UnmanagedType.BStr)] string HTMLText);
		[DispId(32)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void SendSimpleAttachment([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string Text, [MarshalAs(UnmanagedType.BStr)] string Attachment);
		/// <summary>
		/// The widest variant, carrying plain text, HTML text and one attachment string together.
		/// </summary>
		[DispId(33)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void SendTextHtmlAttachment([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string PlainText, [MarshalAs(UnmanagedType.BStr)] string HTMLText, [MarshalAs(UnmanagedType.BStr)] string Attachment);
	}

}
