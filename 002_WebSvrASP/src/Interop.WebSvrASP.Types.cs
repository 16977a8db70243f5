/*
 * Declares the interfaces through which managed code calls the web server component and its
 * request, response, text parser and PNG capture objects. Each coclass-named interface here (Item,
 * PNGCapturer, Request, Response) inherits one I-interface and adds nothing, so a variable of
 * either type sees the same methods. Server and TextParser also inherit an event interface that
 * declares no events, and Server adds the port, directories, last error and log level.
 */
namespace WebSvrASP
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    // The interfaces, coclass interfaces and event interfaces that the classes in
    // Interop.WebSvrASP.cs, TextParserClass.cs and ServerClass.cs implement, declared plainly.

    public interface IItem
    {
        IEnumerator GetEnumerator();
        /// <summary>
        /// C# has no named indexed properties, so Key, indexed by an optional Index, is split into
        /// this getter and the setter below, which takes the new value last.
        /// </summary>
        string get_Key([Optional] object Index);
        void set_Key([Optional] object Index, string outValue);
    }

    public interface Item : IItem
    {
    }

    /// <summary>
    /// A keyed collection, as returned by IServer.MIMETypes.
    /// </summary>
    public interface Collection : IEnumerable
    {
        object Item(object Index);
        int Count { get; }
        void Add(object Item, [Optional] object Key);
        void Remove(object Index);
    }

    /// <summary>
    /// The server's own properties besides the methods of IServer.
    /// </summary>
    public interface Server : IServer, DServer_events_Event
    {
        int Port { get; set; }
        string DefaultDirectory { get; set; }
        string UploadDir { get; set; }
        string LastError { get; }
        int LogLevel { get; set; }
    }

    /// <summary>
    /// Empty: no server events are declared here, yet Server and ServerClass both list this
    /// interface among their bases.
    /// </summary>
    public interface DServer_events_Event
    {
    }

    public interface IPNGCapturer
    {
        bool Init(int WindowHandle, int PictWidth, int PictHeight);
        void ReleaseMemory();
        bool Form2PNG(int WindowHandle);
        void RefreshInvisibleControl(object ControlObject, int ParentLeft, int ParentTop, int ParentWidth, int ParentHeight);
        bool MemDC2PNG();
        bool Pct2Png(object Pict);
    }

    public interface PNGCapturer : IPNGCapturer
    {
    }

    public interface IRequest
    {
        object BinaryRead(int Count);
        string MapPath(string InPath);
    }

    public interface Request : IRequest
    {
    }

    public interface IResponse
    {
        void Write(object Content);
        void WriteFile(string FileName);
        void Flush();
        void WriteImageFile(string ImageFileName);
        void Redirect(string NewPage);
        /// <summary>
        /// The memory block is given as an int address and a byte count.
        /// </summary>
        void WriteMemBytes(int MemoryPtr, int MemorySize);
        void AddCookie(string Name, string Value, int Expires, string Path, string Domain);
        void AddHeader(string Name, string Value);
        void AppendToLog(string Data);
        void BinaryWrite(object Data);
        void Clear();
        void End();
        void WritePart(int StartIndex, int EndIndex);
        void WriteFileEx(string FileName, int Offset, int Length);
        void WriteEx(object Content, int MaxLen);
        void ReserveSpace(int ResponseSpace);
    }

    public interface Response : IResponse
    {
    }

    public interface TextParser : ITextParser, DTextParser_events_Event
    {
    }

    public interface DTextParser_events_Event
    {
    }
}
