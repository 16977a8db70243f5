#pragma warning disable CS1591

namespace QuaviTia
{
    /// <summary>
    /// The GUID is the interface IID that QueryInterface is asked for when a wrapper is cast to
    /// ICertificate, so a changed GUID makes every cast fail with InvalidCastException. Flags
    /// 0x10C0 are TypeLibTypeFlags FDual, FNonExtensible and FDispatchable combined, and they
    /// record how the type library describes the interface.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.GuidAttribute("98D91670-2BF1-441C-8997-650087E9F3AA")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute((short)0x10C0)]
    public interface ICertificate
    {
        /// <summary>
        /// DispId 1 is the number that late-bound callers such as C# dynamic pass to
        /// IDispatch::Invoke; getter and setter share it because COM tells them apart by invoke
        /// kind. For vtable calls, the seven IUnknown and IDispatch methods fill slots 0 to 6, so
        /// the Country getter is slot 7, its setter slot 8 and the State getter slot 9.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        string Country
        {
            // InternalCall with MethodCodeType.Runtime means there is no managed body: the runtime
            // forwards the call to the COM slot, and since PreserveSig is not set, a failing
            // HRESULT comes back as an exception, usually COMException, not as a return code.
            [global::System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            // [In] marshals the value only from caller to COM, so nothing is copied back after the
            // call. The string goes across as a BSTR, and a null string goes as a null BSTR.
            [global::System.Runtime.InteropServices.DispIdAttribute(1)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// State has the same BSTR read-write shape as Country and takes the next two vtable slots,
        /// so inserting a member above it shifts every later slot.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        string State
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(2)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Locality uses DispId 3; it is declared before ValidFrom, and that order, not the DispId,
        /// fixes its vtable slots.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(3)]
        string Locality
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(3)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// DispId 9 sits between 3 and 4 in declaration order, which suits late binding, but
        /// sorting members by DispId would move vtable slots and send calls to the wrong methods. A
        /// DateTime crosses as an OLE Automation DATE, a double that counts days and keeps the time
        /// of day as its fraction, so a fraction of 0.25 means 06:00.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(9)]
        global::System.DateTime ValidFrom
        {
            // A DATE read back carries no time zone, so any DateTimeKind the COM side had in mind
            // is not part of the returned value.
            [global::System.Runtime.InteropServices.DispIdAttribute(9)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            // No MarshalAs is given, so the same DateTime-to-DATE conversion applies on write; a
            // DateTime outside the range a DATE can hold cannot be sent.
            [global::System.Runtime.InteropServices.DispIdAttribute(9)]
            [param: global::System.Runtime.InteropServices.In()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Organization, Unit, CommonName and Email below all repeat the read-write BSTR pattern
        /// with DispIds 4 to 7, each taking a getter slot followed by a setter slot.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(4)]
        string Organization
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(4)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(4)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        [global::System.Runtime.InteropServices.DispIdAttribute(5)]
        string Unit
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(5)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(5)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// CommonName is a plain string both ways; the declaration sets no length or format, so any
        /// check on the value happens inside the COM object and shows up as an exception.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(6)]
        string CommonName
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(6)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(6)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Email keeps DispId 7; two members sharing one DispId would confuse late-bound callers,
        /// even though vtable calls would still work.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(7)]
        string Email
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(7)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(7)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// ValidTo uses the same DATE conversion as ValidFrom, and because a DATE stores time as a
        /// fraction of a day in a double, a time need not round-trip to the exact tick.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(12)]
        global::System.DateTime ValidTo
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(12)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(12)]
            [param: global::System.Runtime.InteropServices.In()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Only a getter is declared, so assigning Issuer does not compile. The interface pointer
        /// that comes back is wrapped as an ICertificate, so the issuer is read through these same
        /// members, and a null pointer from COM arrives as null.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(13)]
        global::QuaviTia.ICertificate Issuer
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(13)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Version is a 32-bit signed int, so any value from -2,147,483,648 to 2,147,483,647 passes
        /// without conversion.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(14)]
        int Version
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(14)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(14)]
            [param: global::System.Runtime.InteropServices.In()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// SerialNumber is also a 32-bit int, so a serial wider than 32 bits cannot be carried by
        /// this property.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(15)]
        int SerialNumber
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(15)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(15)]
            [param: global::System.Runtime.InteropServices.In()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// BitCount is a 16-bit short, so 2048 fits but nothing above 32,767 can be set, and C#
        /// callers holding an int need a cast such as (short)2048.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(17)]
        short BitCount
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(17)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(17)]
            [param: global::System.Runtime.InteropServices.In()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// FriendlyName is a read-write BSTR with DispId 22; its getter and setter slots follow
        /// BitCount's two slots.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(22)]
        string FriendlyName
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(22)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(22)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Handle moves as a plain 32-bit int both ways; the declaration attaches no ownership or
        /// release step to the value.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(25)]
        int Handle
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(25)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(25)]
            [param: global::System.Runtime.InteropServices.In()]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Text is another read-write BSTR; reading it returns a fresh managed string and leaves
        /// the COM side unchanged.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(28)]
        string Text
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(28)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(28)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// The key comes back as a BSTR and becomes an ordinary managed string; the setter sends a
        /// managed string into the COM object as a BSTR.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(29)]
        string PrivateKey
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(29)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(29)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// PublicKey keeps one DispId for get and set, but only its setter carries TypeLibFunc
        /// flags.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(30)]
        string PublicKey
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(30)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            // TypeLibFunc flags 0x41 are FRestricted and FHidden combined, which describe this
            // setter in the type library; the accessor is still declared here, so C# code compiles
            // against it.
            [global::System.Runtime.InteropServices.TypeLibFuncAttribute((short)0x41), global::System.Runtime.InteropServices.DispIdAttribute(30)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Data is a read-write BSTR with DispId 31; a value set here is marshaled in one direction
        /// only.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(31)]
        string Data
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(31)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(31)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// PublicKeyOpenSSH, PublicKeySSH and PublicKeyRSA1 declare only getters, so managed code
        /// can read them but assigning them does not compile.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(32)]
        string PublicKeyOpenSSH
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(32)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// PublicKeySSH has DispId 33 and occupies one vtable slot, as a read-only property has no
        /// setter slot.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(33)]
        string PublicKeySSH
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(33)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// A bool on a COM interface is marshaled as VARIANT_BOOL by default, so -1 from the COM
        /// side arrives as true and 0 as false.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(34)]
        bool HasPrivateKey
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(34)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// PublicKeyRSA1 is read-only like the other key views above and returns a managed copy of
        /// the BSTR.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(35)]
        string PublicKeyRSA1
        {
            [global::System.Runtime.InteropServices.DispIdAttribute(35)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// DispId -552 is the standard DISPID_ABOUTBOX, the number containers look up to find an
        /// About command; it takes no arguments and returns nothing.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(-552)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void About();

        /// <summary>
        /// Password is an [Optional] object marshaled as a VARIANT. When a C# caller leaves it out,
        /// the compiler passes Type.Missing, which reaches COM as VT_ERROR with
        /// DISP_E_PARAMNOTFOUND, the COM marker for an absent argument. Passing null sends VT_EMPTY
        /// instead, which COM sees as a supplied empty value. Filename has no [In] but still flows
        /// inward only, as strings do by default.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(10)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Load([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Password);

        /// <summary>
        /// Save has the same Filename and optional Password shape as Load, so the rule that leaving
        /// out Password and passing null are different holds here too.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(11)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Save([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Password);

        /// <summary>
        /// LoadKey takes the same pair of arguments; an int or string Password travels as VT_I4 or
        /// VT_BSTR inside the VARIANT.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(16)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void LoadKey([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Password);

        /// <summary>
        /// KeyType is the only argument and is optional, so GenerateKey() compiles and sends a
        /// missing-argument VARIANT, leaving the choice to the COM object.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(18)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void GenerateKey([global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object KeyType);

        /// <summary>
        /// Request takes only a Filename BSTR with no password VARIANT, so there is no optional
        /// argument to leave out.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(19)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Request([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename);

        /// <summary>
        /// SaveKey mirrors LoadKey's arguments, so one Password value can be reused for both calls.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(20)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SaveKey([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Password);

        /// <summary>
        /// Export follows the same Filename plus optional Password pattern as Save and SaveKey.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(21)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Export([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Password);

        /// <summary>
        /// Generate takes no arguments and returns nothing, so its effect can only be seen through
        /// the properties above, and a failing HRESULT shows up as an exception.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(23)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Generate();

        /// <summary>
        /// OwnerHwnd is an optional VARIANT, so a handle passed as an int travels as VT_I4; left
        /// out, it arrives as a missing argument.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(24)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Show([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Title, [global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object OwnerHwnd);
    }

    /// <summary>
    /// Flags 0x1040 are FDual and FDispatchable; unlike ICertificate's 0x10C0, the FNonExtensible
    /// bit is not set. Each member takes an input path and an output path as BSTRs and returns
    /// nothing, so success shows only as the absence of an exception.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.GuidAttribute("B15381B5-2FCA-4A29-981E-C92721A3E97A")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute((short)0x1040)]
    public interface ISmtpEncoder
    {
        /// <summary>
        /// DispIds 1 to 4 follow declaration order here, and after the seven IDispatch slots Base64
        /// is vtable slot 7, Uuencode 8, QuotedPrintable 9 and BinHex4 10.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Base64([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string InFile, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string OutFile);

        /// <summary>
        /// Uuencode has the same two-path signature as Base64; swapping their declarations would
        /// swap which encoding each name calls.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Uuencode([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string InFile, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string OutFile);

        /// <summary>
        /// QuotedPrintable passes both paths as BSTRs; a null path reaches COM as a null BSTR.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(3)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void QuotedPrintable([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string InFile, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string OutFile);

        /// <summary>
        /// BinHex4 is the last slot of this interface, so a new member added below it does not move
        /// the existing slots.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(4)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void BinHex4([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string InFile, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string OutFile);
    }

    /// <summary>
    /// DefaultMember names ToString for reflection-based callers, matching DispId 0, DISPID_VALUE,
    /// on the method, which is what IDispatch callers get when they invoke the object without a
    /// member name.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("ToString")]
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.GuidAttribute("59E5F6A9-BE13-4A62-AEB1-66B90C886B77")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute((short)0x1040)]
    public interface ISmtpHdr
    {
        /// <summary>
        /// Because a member declared on an interface hides object.ToString, calling ToString on a
        /// reference typed as ISmtpHdr makes a COM call and returns its BSTR, while the same object
        /// typed as object runs the wrapper's own ToString.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(0)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string ToString();
    }

    /// <summary>
    /// This collection interface declares no DefaultMember, and its ToString uses DispId 5, not the
    /// 0 used on ISmtpHdr.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.GuidAttribute("2662100E-7ACE-437D-847E-5776D087A4AB")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute((short)0x1040)]
    public interface ISmtpHdrs
    {
        /// <summary>
        /// The same hiding rule applies: ToString on an ISmtpHdrs-typed reference goes to the COM
        /// object.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(5)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string ToString();

        /// <summary>
        /// Name is a required BSTR and Value an optional VARIANT, so Add(name) alone sends a
        /// missing-argument VARIANT, not an empty string. The returned interface pointer is wrapped
        /// as SmtpHdr.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::QuaviTia.SmtpHdr Add([global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Value);

        /// <summary>
        /// Index is a required VARIANT, so the compiler accepts any type and the COM object decides
        /// at run time; an int travels as VT_I4 and a string as VT_BSTR.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Remove([global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Index);

        /// <summary>
        /// RemoveAll takes no arguments; a failure surfaces as an exception like every other call
        /// here.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(3)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void RemoveAll();
    }

    /// <summary>
    /// The GUID is the IID queried when a message wrapper is cast to ISmtpMsg; flags 0x1040 mark it
    /// dual and dispatchable.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("Body")]
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.GuidAttribute("BF793957-55DE-4B48-8D54-282F1D52CF8C")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute((short)0x1040)]
    public interface ISmtpMsg
    {
        /// <summary>
        /// Save (DispId 3) is declared before Load (DispId 4), and that order fixes their vtable
        /// slots; unlike ICertificate's versions, both take only a path.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(3)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Save([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename);

        /// <summary>
        /// Load takes one BSTR path and returns nothing, so the result of loading shows up only in
        /// later calls on the same message object.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(4)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Load([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename);

        /// <summary>
        /// Filename is required, while ContentType and Encoding are optional VARIANTs, so
        /// Attach(path) compiles and sends two missing-argument markers. The result comes back as
        /// an SmtpMsg interface pointer.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(30)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::QuaviTia.SmtpMsg Attach([global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object ContentType, [global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.Optional(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Encoding);

        /// <summary>
        /// Cert is a required VARIANT, so a COM wrapper passed here travels as its interface
        /// pointer inside the VARIANT; the compiler accepts any value, and a wrong type is caught
        /// only by the COM object at run time.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(33)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Sign([global::System.Runtime.InteropServices.In(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Cert);

        /// <summary>
        /// Unlike Sign, RecipientCert has no [In], but a VARIANT passed by value still flows only
        /// inward.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(34)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Encrypt([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object RecipientCert);

        /// <summary>
        /// Unlike Attach, ContentType and Encoding are not marked Optional, so C# callers must
        /// supply both, passing Type.Missing to leave one out. The returned BSTR becomes a managed
        /// string.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(35)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Embed([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Filename, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object ContentType, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Encoding);
    }

    /// <summary>
    /// This is the message collection's IID; only Add is declared on it.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.GuidAttribute("1745FECC-B514-4089-B649-262C0EA0688F")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute((short)0x1040)]
    public interface ISmtpMsgs
    {
        /// <summary>
        /// Add takes no arguments and returns the new message as an SmtpMsg interface pointer
        /// wrapped for managed use.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = global::System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::QuaviTia.SmtpMsg Add();
    }
}
#pragma warning restore CS1591
