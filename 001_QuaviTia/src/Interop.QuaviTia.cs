/*
 * Declares the managed COM interop surface for an SMTP client component. It covers an event
 * dispinterface, creatable coclass wrappers for encoder, header, header-list, message and
 * message-list objects, the main dual command interface, a notify callback interface, one delegate
 * per event, and enums for the values those members exchange. Every method body is extern and
 * InternalCall, so the runtime forwards each call to the COM object and the managed types hold no
 * state of their own. Events reach a sink in one of two ways: by DispId through
 * _IwodSmtpComEvents, or through IwodSmtpClientNotify, whose methods also receive the sender. The
 * delegates copy the event signatures one for one, so a sink can hand each event on to managed
 * handlers.
 */
namespace QuaviTia
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This is a pure dispinterface, so callers reach its members by DispId and never by
    /// declaration order. The DispIds must stay as they are, but the methods may be reordered
    /// freely. DefaultMember("Done") points at the member with DispId 0. PreserveSig stops the
    /// runtime from turning a returned HRESULT into an exception.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable), DefaultMember("Done"), Guid("B22638C1-F805-4015-8EF6-C06215905156")]
    public interface _IwodSmtpComEvents
    {
        [DispId(0), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Done(int ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorText);
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StateChange(SmtpStates OldState);
        [DispId(2), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Connecting([MarshalAs(UnmanagedType.BStr)] string Hostname, int Port);
        [DispId(3), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Connected([MarshalAs(UnmanagedType.BStr)] string Capabilities);
        [DispId(4), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Disconnected(int ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorText);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)]
        void Progress(int Position, int Total);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        void DNSResponse([MarshalAs(UnmanagedType.BStr)] string Address, [MarshalAs(UnmanagedType.BStr)] string Response, bool Success, [MarshalAs(UnmanagedType.Struct)] object ID);
        [DispId(7), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void HostCertificate([MarshalAs(UnmanagedType.Interface)] ICertificate Cert, int ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorText, ref bool Accept);
    }

    /// <summary>
    /// The class is a ComImport coclass, so new SmtpEncoderClass() creates the COM object
    /// registered under its Guid. ClassInterfaceType.None means no class interface is generated,
    /// and calls go through the ISmtpEncoder methods declared here. Each method takes an input path
    /// and an output path as BSTRs and returns nothing.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), Guid("A78388B9-D3E6-4920-8CB7-1C0F9B604FC4")]
    public class SmtpEncoderClass : ISmtpEncoder, SmtpEncoder
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void Base64([MarshalAs(UnmanagedType.BStr)] string InFile, [MarshalAs(UnmanagedType.BStr)] string OutFile);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Uuencode([MarshalAs(UnmanagedType.BStr)] string InFile, [MarshalAs(UnmanagedType.BStr)] string OutFile);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void QuotedPrintable([MarshalAs(UnmanagedType.BStr)] string InFile, [MarshalAs(UnmanagedType.BStr)] string OutFile);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        public virtual extern void BinHex4([MarshalAs(UnmanagedType.BStr)] string InFile, [MarshalAs(UnmanagedType.BStr)] string OutFile);
    }

    /// <summary>
    /// DefaultMember and DispId 0 both name ToString, so a late-bound caller that reads a header
    /// object's default value gets this string.
    /// </summary>
    [Guid("5BBDC975-2FD4-400A-8608-650924ED17E0"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport, DefaultMember("ToString"), ClassInterface(ClassInterfaceType.None)]
    public class SmtpHdrClass : ISmtpHdr, SmtpHdr
    {
        /// <summary>
        /// The declaration has no override, so it hides object.ToString. A call made through a
        /// SmtpHdrClass reference reaches the COM method, while a call made through an object
        /// reference does not.
        /// </summary>
        [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ToString();
    }

    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport, Guid("07ED7A7D-5A91-4550-90AC-B755EE709001")]
    public class SmtpHdrsClass : ISmtpHdrs, SmtpHdrs
    {
        /// <summary>
        /// Here ToString has DispId 5, not 0, so unlike SmtpHdrClass it is not the collection's
        /// default value.
        /// </summary>
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ToString();
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern SmtpHdr Add([MarshalAs(UnmanagedType.BStr), In] string Name, [In, MarshalAs(UnmanagedType.Struct), Optional] object Value);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern void Remove([MarshalAs(UnmanagedType.Struct), In] object Index);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        public virtual extern void RemoveAll();
    }

    [Guid("C8E09582-C0E4-4D67-9309-F2B86F99119B"), ComImport, DefaultMember("Body"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class SmtpMsgClass : ISmtpMsg, SmtpMsg
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        public virtual extern void Save([MarshalAs(UnmanagedType.BStr)] string Filename);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Load([MarshalAs(UnmanagedType.BStr)] string Filename);
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(30), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern SmtpMsg Attach([MarshalAs(UnmanagedType.BStr), In] string Filename, [In, MarshalAs(UnmanagedType.Struct), Optional] object ContentType, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Encoding);
        [DispId(0x21), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Sign([In, MarshalAs(UnmanagedType.Struct)] object Cert);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x22)]
        public virtual extern void Encrypt([MarshalAs(UnmanagedType.Struct)] object RecipientCert);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x23)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string Embed([MarshalAs(UnmanagedType.BStr)] string Filename, [MarshalAs(UnmanagedType.Struct)] object ContentType, [MarshalAs(UnmanagedType.Struct)] object Encoding);
    }

    [TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), ComImport, Guid("823AF2BC-81AC-4463-8F59-A92585574C1B")]
    public class SmtpMsgsClass : ISmtpMsgs, SmtpMsgs
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern SmtpMsg Add();
    }

    /// <summary>
    /// No InterfaceType attribute is given, so the default InterfaceIsDual applies, which agrees
    /// with the FDual flag. Early-bound calls go through the vtable, so the declaration order of
    /// the methods must match the COM interface; the DispIds govern late-bound calls only. No
    /// method here uses PreserveSig, so a failing HRESULT reaches the caller as an exception.
    /// </summary>
    [ComImport, GuidAttribute("DA81A2BB-EEDB-4EC2-ADDF-0794F0E351E5")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IwodSmtpCom {
        /// <summary>
        /// The DispId -552 is the standard dispatch id for an about box.
        /// </summary>
        [DispId(-552), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void About();
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Connect();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        void Disconnect();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(14)]
        void SendMessage();
        [DispId(13), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Reset();
        [DispId(22), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void QueryDNS(DnsQueryTypes Type, [MarshalAs(UnmanagedType.BStr)] string Address, short Timeout, [MarshalAs(UnmanagedType.Struct), Optional, In] object ID);
        [DispId(0x1a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateSimple([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string Text);
        [DispId(0x1b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateTextHtml([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string PlainText, [MarshalAs(UnmanagedType.BStr)] string HTMLText);
        [DispId(0x1c), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateSimpleAttachment([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string Text, [MarshalAs(UnmanagedType.BStr)] string Attachment);
        [DispId(0x1d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateTextHtmlAttachment([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string PlainText, [MarshalAs(UnmanagedType.BStr)] string HTMLText, [MarshalAs(UnmanagedType.BStr)] string Attachment);
        [DispId(30), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SendSimple([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string Text);
        [DispId(0x1f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SendTextHtml([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string PlainText, [MarshalAs(UnmanagedType.BStr)] string HTMLText);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x20)]
        void SendSimpleAttachment([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string Text, [MarshalAs(UnmanagedType.BStr)] string Attachment);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x21)]
        void SendTextHtmlAttachment([MarshalAs(UnmanagedType.BStr)] string From, [MarshalAs(UnmanagedType.BStr)] string To, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string PlainText, [MarshalAs(UnmanagedType.BStr)] string HTMLText, [MarshalAs(UnmanagedType.BStr)] string Attachment);
    }

    /// <summary>
    /// This callback interface is an alternative to the event source above. Each method carries the
    /// same DispId as its counterpart, with the sending solmenixSmtpCom instance added as the first
    /// argument. A single implementation can therefore tell several senders apart.
    /// </summary>
    [Guid("3AB49CFC-15F1-41DA-B63A-D9D61A39101E"), ComImport, DefaultMember("Done"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IwodSmtpClientNotify
    {
        /// <summary>
        /// Because this interface is dual, its declaration order must match the vtable of the COM
        /// interface, while the DispIds serve late-bound calls. None of its methods is PreserveSig,
        /// which differs from _IwodSmtpComEvents.
        /// </summary>
        [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Done([MarshalAs(UnmanagedType.Interface)] solmenixSmtpCom Owner, int ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorText);
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StateChange([MarshalAs(UnmanagedType.Interface)] solmenixSmtpCom Owner, SmtpStates OldState);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Connecting([MarshalAs(UnmanagedType.Interface)] solmenixSmtpCom Owner, [MarshalAs(UnmanagedType.BStr)] string Hostname, int Port);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        void Connected([MarshalAs(UnmanagedType.Interface)] solmenixSmtpCom Owner, [MarshalAs(UnmanagedType.BStr)] string Capabilities);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        void Disconnected([MarshalAs(UnmanagedType.Interface)] solmenixSmtpCom Owner, int ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorText);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)]
        void Progress([MarshalAs(UnmanagedType.Interface)] solmenixSmtpCom Owner, int Position, int Total);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        void DNSResponse([MarshalAs(UnmanagedType.Interface)] solmenixSmtpCom Owner, [MarshalAs(UnmanagedType.BStr)] string Address, [MarshalAs(UnmanagedType.BStr)] string Response, bool Success, [MarshalAs(UnmanagedType.Struct)] object ID);
        [DispId(7), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void HostCertificate([MarshalAs(UnmanagedType.Interface)] solmenixSmtpCom Owner, [MarshalAs(UnmanagedType.Interface)] ICertificate Cert, int ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorText, ref bool Accept);
    }

    /// <summary>
    /// The eight delegates are hidden from COM and match the _IwodSmtpComEvents signatures exactly,
    /// without an owner argument, so event handlers can be typed against them.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IwodSmtpComEvents_ConnectedEventHandler([MarshalAs(UnmanagedType.BStr)] string Capabilities);

    [ComVisible(false)]
    public delegate void _IwodSmtpComEvents_ConnectingEventHandler([MarshalAs(UnmanagedType.BStr)] string Hostname, int Port);

    [ComVisible(false)]
    public delegate void _IwodSmtpComEvents_DNSResponseEventHandler([MarshalAs(UnmanagedType.BStr)] string Address, [MarshalAs(UnmanagedType.BStr)] string Response, bool Success, [MarshalAs(UnmanagedType.Struct)] object ID);

    [ComVisible(false)]
    public delegate void _IwodSmtpComEvents_DisconnectedEventHandler(int ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorText);

    [ComVisible(false)]
    public delegate void _IwodSmtpComEvents_DoneEventHandler(int ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorText);

    [ComVisible(false)]
    public delegate void _IwodSmtpComEvents_HostCertificateEventHandler([MarshalAs(UnmanagedType.Interface)] ICertificate Cert, int ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorText, ref bool Accept);

    [ComVisible(false)]
    public delegate void _IwodSmtpComEvents_ProgressEventHandler(int Position, int Total);

    [ComVisible(false)]
    public delegate void _IwodSmtpComEvents_StateChangeEventHandler(SmtpStates OldState);

    /// <summary>
    /// NormalPriority is 0, so an uninitialized PrioritiesEnum field equals NormalPriority.
    /// </summary>
    public enum PrioritiesEnum
    {
        NormalPriority = 0,
        HighPriority = 1,
        LowPriority = 2
    }

    /// <summary>
    /// The nonzero members are the distinct bits 1, 2, 4 and 8, so combined values stay separable;
    /// for example, OnDeliverySuccess | OnDeliveryFailure is 3. The enum carries no [Flags]
    /// attribute, so ToString on 3 prints "3" rather than the member names.
    /// </summary>
    public enum ReceiptsEnum
    {
        /// <summary>
        /// NoReceipt is 0, so it is also the default value of the enum.
        /// </summary>
        NoReceipt = 0,
        OnDeliveryDelay = 4,
        OnDeliveryFailure = 2,
        OnDeliverySuccess = 1,
        OnReadMessage = 8
    }

    /// <summary>
    /// The members are the bits 1, 4, 8 and 0x10 (16). No member has the value 0, so
    /// default(SmtpAuthentications) matches none of them.
    /// </summary>
    public enum SmtpAuthentications
    {
        AuthCramMD5 = 0x10,
        AuthLogin = 4,
        AuthNone = 1,
        AuthPlain = 8
    }

    /// <summary>
    /// The values run from 0 to 3 as single choices, not bits. SecurityNone is 0 and is therefore
    /// the default.
    /// </summary>
    public enum SmtpSecurityEnum
    {
        SecurityAllowed = 1,
        SecurityImplicit = 3,
        SecurityNone = 0,
        SecurityRequired = 2
    }

    /// <summary>
    /// Members are declared alphabetically, but their values run from 0 to 16 with no gaps, one per
    /// member, so any comparison goes by number. Sorted by value, they read: Disconnected,
    /// RelayResolvingMX, RelayResolvingA, Connecting, SendingGreeting, LogonInProgress, Connected,
    /// SendingMailFrom, SendingRcptTo, SendingData, SendingHeaders, SendingBody, Resetting,
    /// Completed, Retrying, NegotiatingSSL, EstablishedSSL.
    /// </summary>
    public enum SmtpStates
    {
        Completed = 13,
        Connected = 6,
        Connecting = 3,
        Disconnected = 0,
        /// <summary>
        /// 0x10 is 16, one above NegotiatingSSL at 15.
        /// </summary>
        EstablishedSSL = 0x10,
        LogonInProgress = 5,
        NegotiatingSSL = 15,
        RelayResolvingA = 2,
        RelayResolvingMX = 1,
        Resetting = 12,
        Retrying = 14,
        SendingBody = 11,
        SendingData = 9,
        SendingGreeting = 4,
        SendingHeaders = 10,
        SendingMailFrom = 7,
        SendingRcptTo = 8
    }
}
