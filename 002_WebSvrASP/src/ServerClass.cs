/*
 * Binds the server component's COM class so managed code can create and drive it. Every method is
 * extern with no managed body, and the runtime forwards each call to the COM object. DispId fixes
 * the dispatch id that a call uses, and MarshalAs BStr and IDispatch choose how strings and object
 * arguments cross to the component. Callbacks are handed over as int function addresses, each with
 * an int parameter passed alongside.
 */
namespace WebSvrASP
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ClassInterface 0 is ClassInterfaceType.None, so no class interface is generated. The
    /// ComSourceInterfaces string names DServer_events as the event source, and the double null
    /// ends that list.
    /// </summary>
    [ComImport, Guid("E185D653-B192-11D4-99AE-0008C724300C"), ClassInterface((short) 0), ComSourceInterfaces("WebSvrASP.DServer_events\0\0"), TypeLibType((short) 2)]
    public class ServerClass : IServer, Server, DServer_events_Event
    {
        [DispId(0x6002000a)][return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string URLEncode([MarshalAs(UnmanagedType.BStr), In] string EncodeString);
        [DispId(0x6002000d)]
        public virtual extern void SetCallback([In] int CallbackFn, [In] int CallbackParam);
        [DispId(0x60020006)]
        public virtual extern bool StartServer();
        [DispId(0x60020007)]
        public virtual extern bool StopServer();
        [DispId(0x60020017)]
        public virtual extern bool InitComponent([MarshalAs(UnmanagedType.BStr), In] string LicenseKey);
        /// <summary>
        /// ObjectInstance crosses as an IDispatch pointer, so the component reaches the object
        /// through dispatch calls.
        /// </summary>
        [DispId(0x60020016)]
        public virtual extern bool AddASPObject([In, MarshalAs(UnmanagedType.BStr)] string ScriptingName, [MarshalAs(UnmanagedType.IDispatch), In] object ObjectInstance);
        [DispId(0x6002001a)]
        public virtual extern void ExecuteASPPage_FromFile([MarshalAs(UnmanagedType.BStr), In] string FileName, [MarshalAs(UnmanagedType.IDispatch), In] object RequestObject, [In, MarshalAs(UnmanagedType.IDispatch)] object ResponseObject);
        [DispId(0x6002001c)]
        public virtual extern void SetIncludeCallback([In] int CallbackFn, [In] int CallbackParam);
        [DispId(0x60020020)]
        public virtual extern bool InitSSL([MarshalAs(UnmanagedType.BStr), In] string PrivateKeyFile, [MarshalAs(UnmanagedType.BStr), In] string CertificateFile, [In, MarshalAs(UnmanagedType.BStr)] string PrivatePassword);
        [DispId(0x60020025)]
        public virtual extern void SetEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object EventHandler);
        [return: MarshalAs(UnmanagedType.BStr)][DispId(0x60020000)]
        public virtual extern string MapVirtualPath([MarshalAs(UnmanagedType.BStr), In] string InPath);
        [DispId(0x6002002b)]
        public virtual extern void AddVirtualDir([MarshalAs(UnmanagedType.BStr), In] string VirtualDir, [MarshalAs(UnmanagedType.BStr), In] string RealDir);
        [DispId(0x6002002e)]
        public virtual extern void SetThreadCallback([In] int CallbackAddress, [In] int CallbackParam);
        [DispId(0x60020030)]
        public virtual extern bool SaveConfig([MarshalAs(UnmanagedType.BStr), In] string Location);
        [DispId(0x60020031)]
        public virtual extern bool LoadConfig([MarshalAs(UnmanagedType.BStr), In] string Location);
        /// <summary>
        /// The other object arguments in this class cross as IDispatch, but this collection comes
        /// back as a plain interface pointer, typed as the Collection interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)][DispId(0x60020032)]
        public virtual extern Collection MIMETypes();
    }
}
