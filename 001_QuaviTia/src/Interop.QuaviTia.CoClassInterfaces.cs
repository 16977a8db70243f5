namespace QuaviTia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interfaces: each names its coclass and carries the Guid of that coclass's default
    /// interface, adding no members of its own.
    /// </summary>
    [ComImport, Guid("B15381B5-2FCA-4A29-981E-C92721A3E97A"), CoClass(typeof(SmtpEncoderClass))]
    public interface SmtpEncoder : ISmtpEncoder
    {
    }

    [ComImport, Guid("59E5F6A9-BE13-4A62-AEB1-66B90C886B77"), CoClass(typeof(SmtpHdrClass))]
    public interface SmtpHdr : ISmtpHdr
    {
    }

    [ComImport, Guid("2662100E-7ACE-437D-847E-5776D087A4AB"), CoClass(typeof(SmtpHdrsClass))]
    public interface SmtpHdrs : ISmtpHdrs
    {
    }

    [ComImport, Guid("BF793957-55DE-4B48-8D54-282F1D52CF8C"), CoClass(typeof(SmtpMsgClass))]
    public interface SmtpMsg : ISmtpMsg
    {
    }

    [ComImport, Guid("1745FECC-B514-4089-B649-262C0EA0688F"), CoClass(typeof(SmtpMsgsClass))]
    public interface SmtpMsgs : ISmtpMsgs
    {
    }

    [ComImport, Guid("DA81A2BB-EEDB-4EC2-ADDF-0794F0E351E5"), CoClass(typeof(solmenixSmtpComClass))]
    public interface solmenixSmtpCom : IwodSmtpCom, _IwodSmtpComEvents_Event
    {
    }

    /// <summary>
    /// Managed view of the source interface _IwodSmtpComEvents. Only the event that callers hook
    /// is declared.
    /// </summary>
    [ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _IwodSmtpComEvents_Event
    {
        event _IwodSmtpComEvents_ProgressEventHandler Progress;
    }

    /// <summary>
    /// Record types for QueryDNS. No caller passes one, so no values are declared.
    /// </summary>
    public enum DnsQueryTypes
    {
    }
}
