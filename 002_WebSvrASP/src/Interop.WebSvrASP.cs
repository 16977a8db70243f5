/*
 * Declares managed COM interop types for an ASP page server: creatable classes for request,
 * response, keyed items and PNG capture, plus the server and text-parser interfaces. Every member
 * is extern with no managed body, so the runtime forwards each call to the COM object behind it.
 * Strings are converted to BSTR, while object arguments travel as VARIANT or IDispatch. A host
 * configures and starts the server through IServer and hands Request and Response objects to
 * ExecuteASPPage_FromFile for one page run. Native callbacks are registered by passing a function
 * address and a parameter as plain integers.
 */
namespace WebSvrASP
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Creating this class creates the COM object with this GUID. ClassInterfaceType.None means no
    /// extra class interface is generated, so members are reached through the interfaces it lists.
    /// </summary>
    [ComImport, Guid("E185D65F-B192-11D4-99AE-0008C724300C"), ClassInterface((short) 0), TypeLibType((short) 2)]
    public class ItemClass : IItem, Item, IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard dispatch ID for enumeration. The custom marshaler wraps the
        /// native IEnumVARIANT as an IEnumerator so foreach works over the items.
        /// </summary>
        [DispId(-4)][return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public virtual extern IEnumerator GetEnumerator();
        /// <summary>
        /// The getter and setter share one DispId because, marked SpecialName, they form the
        /// indexed Key property. Index travels as a VARIANT, so a number or a string can be passed
        /// as the argument.
        /// </summary>
        [SpecialName, DispId(0x60020007)][return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_Key([In, Optional, MarshalAs(UnmanagedType.Struct)] object Index);
        /// <summary>
        /// The assigned value comes last, after the index, which follows the COM property-put
        /// convention.
        /// </summary>
        [SpecialName, DispId(0x60020007)]
        public virtual extern void set_Key([Optional, MarshalAs(UnmanagedType.Struct), In] object Index, [MarshalAs(UnmanagedType.BStr), In] string outValue);
    }

    [ComImport, Guid("76000297-9925-4CBB-A36B-ABC3235004C3"), DefaultMember("Value"), TypeLibType((short) 2), ClassInterface((short) 0)]
    public class PNGCapturerClass : IPNGCapturer, PNGCapturer
    {
        /// <summary>
        /// The window handle and picture size are passed as 32-bit integers, and the native boolean
        /// result comes back as a managed bool.
        /// </summary>
        [DispId(0x60020003)]
        public virtual extern bool Init([In] int WindowHandle, [In] int PictWidth, [In] int PictHeight);
        [DispId(0x60020008)]
        public virtual extern void ReleaseMemory();
        [DispId(0x60020009)]
        public virtual extern bool Form2PNG([In] int WindowHandle);
        /// <summary>
        /// ControlObject is marshaled as IDispatch, so it must be an object COM can reach through a
        /// dispatch interface.
        /// </summary>
        [DispId(0x6002000a)]
        public virtual extern void RefreshInvisibleControl([In, MarshalAs(UnmanagedType.IDispatch)] object ControlObject, [In] int ParentLeft, [In] int ParentTop, [In] int ParentWidth, [In] int ParentHeight);
        [DispId(0x6002000c)]
        public virtual extern bool MemDC2PNG();
        [DispId(0x6002000f)]
        public virtual extern bool Pct2Png([In, MarshalAs(UnmanagedType.IDispatch)] object Pict);
    }

    [ComImport, Guid("E185D659-B192-11D4-99AE-0008C724300C"), ClassInterface((short) 0), TypeLibType((short) 2)]
    public class RequestClass : IRequest, Request
    {
        /// <summary>
        /// The result is a VARIANT converted to a managed object, so callers cast it to whatever
        /// type it actually holds.
        /// </summary>
        [DispId(0x60020016)][return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object BinaryRead([In] int Count);
        [DispId(0x6002001b)][return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string MapPath([MarshalAs(UnmanagedType.BStr), In] string InPath);
    }

    /// <summary>
    /// DefaultMember names Write, whose DispId 0 makes it the default member for late-bound callers
    /// too.
    /// </summary>
    [ComImport, Guid("E185D656-B192-11D4-99AE-0008C724300C"), ClassInterface((short) 0), TypeLibType((short) 2), DefaultMember("Write")]
    public class ResponseClass : IResponse, Response
    {
        /// <summary>
        /// Content is a VARIANT, so any value the marshaler can convert to one can be written.
        /// </summary>
        [DispId(0)]
        public virtual extern void Write([In, MarshalAs(UnmanagedType.Struct)] object Content);
        [DispId(0x60020001)]
        public virtual extern void WriteFile([In, MarshalAs(UnmanagedType.BStr)] string FileName);
        [DispId(0x60020002)]
        public virtual extern void Flush();
        [DispId(0x60020003)]
        public virtual extern void WriteImageFile([In, MarshalAs(UnmanagedType.BStr)] string ImageFileName);
        [DispId(0x6002000e)]
        public virtual extern void Redirect([In, MarshalAs(UnmanagedType.BStr)] string NewPage);
        /// <summary>
        /// The memory is given as a raw address and size in 32-bit integers. That memory must stay
        /// valid and unmoved until the call returns, because only the address crosses over.
        /// </summary>
        [DispId(0x6002000f)]
        public virtual extern void WriteMemBytes([In] int MemoryPtr, [In] int MemorySize);
        [DispId(0x60020011)]
        public virtual extern void AddCookie([In, MarshalAs(UnmanagedType.BStr)] string Name, [In, MarshalAs(UnmanagedType.BStr)] string Value, [In] int Expires, [In, MarshalAs(UnmanagedType.BStr)] string Path, [In, MarshalAs(UnmanagedType.BStr)] string Domain);
        [DispId(0x60020020)]
        public virtual extern void AddHeader([In, MarshalAs(UnmanagedType.BStr)] string Name, [In, MarshalAs(UnmanagedType.BStr)] string Value);
        [DispId(0x60020014)]
        public virtual extern void AppendToLog([MarshalAs(UnmanagedType.BStr), In] string Data);
        /// <summary>
        /// Data is passed as a VARIANT, so binary content is wrapped in a value the marshaler can
        /// convert, such as a byte array.
        /// </summary>
        [DispId(0x60020021)]
        public virtual extern void BinaryWrite([In, MarshalAs(UnmanagedType.Struct)] object Data);
        [DispId(0x60020016)]
        public virtual extern void Clear();
        [DispId(0x60020017)]
        public virtual extern void End();
        [DispId(0x60020026)]
        public virtual extern void WritePart([In] int StartIndex, [In] int EndIndex);
        [DispId(0x60020028)]
        public virtual extern void WriteFileEx([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] int Offset, [In] int Length);
        [DispId(0x60020029)]
        public virtual extern void WriteEx([In, MarshalAs(UnmanagedType.Struct)] object Content, [In] int MaxLen);
        [DispId(0x6002002a)]
        public virtual extern void ReserveSpace([In] int ResponseSpace);
    }

    /// <summary>
    /// In a ComImport interface the declaration order sets the vtable slots. Reordering, inserting
    /// or removing members makes calls reach the wrong native method.
    /// </summary>
    [ComImport, Guid("E185D654-B192-11D4-99AE-0008C724300C"), TypeLibType((short) 0x10d0)]
    public interface IServer
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x6002000a)][return: MarshalAs(UnmanagedType.BStr)]
        string URLEncode([MarshalAs(UnmanagedType.BStr), In] string EncodeString);
        /// <summary>
        /// CallbackFn is a native function address and CallbackParam an integer stored with it. A
        /// delegate turned into a pointer for this must stay referenced as long as the server may
        /// call it, or the garbage collector can free it.
        /// </summary>
        [DispId(0x6002000d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetCallback([In] int CallbackFn, [In] int CallbackParam);
        [DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool StartServer();
        [DispId(0x60020007), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool StopServer();
        [DispId(0x60020017), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool InitComponent([MarshalAs(UnmanagedType.BStr), In] string LicenseKey);
        [DispId(0x60020016), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool AddASPObject([In, MarshalAs(UnmanagedType.BStr)] string ScriptingName, [MarshalAs(UnmanagedType.IDispatch), In] object ObjectInstance);
        /// <summary>
        /// Both request and response arguments are marshaled as IDispatch, so RequestClass and
        /// ResponseClass instances or other dispatchable objects can be passed.
        /// </summary>
        [DispId(0x6002001a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ExecuteASPPage_FromFile([MarshalAs(UnmanagedType.BStr), In] string FileName, [MarshalAs(UnmanagedType.IDispatch), In] object RequestObject, [MarshalAs(UnmanagedType.IDispatch), In] object ResponseObject);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x6002001c)]
        void SetIncludeCallback([In] int CallbackFn, [In] int CallbackParam);
        /// <summary>
        /// All three file and password arguments are converted to BSTR, and the result is returned
        /// as a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020020)]
        bool InitSSL([MarshalAs(UnmanagedType.BStr), In] string PrivateKeyFile, [In, MarshalAs(UnmanagedType.BStr)] string CertificateFile, [In, MarshalAs(UnmanagedType.BStr)] string PrivatePassword);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020025)]
        void SetEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object EventHandler);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020000)][return: MarshalAs(UnmanagedType.BStr)]
        string MapVirtualPath([MarshalAs(UnmanagedType.BStr), In] string InPath);
        [DispId(0x6002002b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AddVirtualDir([MarshalAs(UnmanagedType.BStr), In] string VirtualDir, [MarshalAs(UnmanagedType.BStr), In] string RealDir);
        /// <summary>
        /// This follows the same address-plus-parameter pattern as SetCallback, with the same need
        /// to keep a managed delegate alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x6002002e)]
        void SetThreadCallback([In] int CallbackAddress, [In] int CallbackParam);
        [DispId(0x60020030), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool SaveConfig([In, MarshalAs(UnmanagedType.BStr)] string Location);
        [DispId(0x60020031), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool LoadConfig([MarshalAs(UnmanagedType.BStr), In] string Location);
        /// <summary>
        /// The native collection comes back as an interface pointer wrapped in the Collection type.
        /// </summary>
        [DispId(0x60020032), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        Collection MIMETypes();
    }

    /// <summary>
    /// SetParseCallback carries DispId 0, which matches the DefaultMember attribute, so late-bound
    /// default calls reach it.
    /// </summary>
    [ComImport, Guid("E185D663-B192-11D4-99AE-0008C724300C"), TypeLibType((short) 0x10d0), DefaultMember("SetParseCallback")]
    public interface ITextParser
    {
        /// <summary>
        /// The parsed output returns as a BSTR and is converted to a managed string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020004)][return: MarshalAs(UnmanagedType.BStr)]
        string ParseFile([MarshalAs(UnmanagedType.BStr), In] string FileName);
        [return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60020005)]
        string ParseString([In, MarshalAs(UnmanagedType.BStr)] string InputString);
        [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetParseCallback([In] int CallbackFn, [In] int CallbackParam);
    }
}
