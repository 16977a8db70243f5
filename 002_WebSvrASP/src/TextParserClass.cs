/*
 * Declares a COM-imported text parser class whose methods have no managed body, so each call is
 * forwarded through COM interop to the registered component, with strings marshalled as BSTRs.
 * Events raised by the component reach managed handlers through the DTextParser_events source
 * interface.
 */
namespace WebSvrASP {
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// DefaultMember names SetParseCallback because it carries dispatch ID 0, the default member of
    /// a dispatch interface.
    /// </summary>
    [DefaultMember("SetParseCallback")]
    [ComSourceInterfaces("WebSvrASP.DTextParser_events\0\0")]
    [Guid("E185D662-B192-11D4-99AE-0008C724300C")]
    [TypeLibType(((short)(2)))]
    [ClassInterface(((short)(0)))]
    [ComImport()]
    public class TextParserClass : ITextParser, TextParser, DTextParser_events_Event {
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020004)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ParseFile([In()] [MarshalAs(UnmanagedType.BStr)] string FileName);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020005)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ParseString([In()] [MarshalAs(UnmanagedType.BStr)] string InputString);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        public virtual extern void SetParseCallback([In()] int CallbackFn, [In()] int CallbackParam);
    }
}
