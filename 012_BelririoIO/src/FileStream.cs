using System;
using IO = System.IO;

namespace Belririo.IO {
    /// <summary>
    /// Belririo.IO.FileStream
    /// A stream to random access a file with System.Int64 indexes.
    /// </summary>
    public class FileStream : System.IO.FileStream {
        /// <summary>
        /// Opens the file in the given mode with the base class's default access and sharing.
        /// </summary>
        public FileStream(string strFileName, System.IO.FileMode eMode)
            : base(strFileName, eMode) { }

        /// <summary>
        /// Writes a block of bytes to the stream using data from a buffer.
        /// </summary>
        public void Write(byte[] aBuffer, Int64 nStartIndex, Int64 nCount) {
            // The base overload takes Int32 offsets, so it is used only when both values fit.
            // Otherwise each byte is written with its own call, indexing the array with Int64.
            if (nCount <= Int32.MaxValue && nStartIndex <= Int32.MaxValue) {
                base.Write(aBuffer, (Int32)nStartIndex, (Int32)nCount);
            } else {
                for (Int64 i = nStartIndex; i < (nStartIndex + nCount); i++) {
                    WriteByte(aBuffer[i]);
                }
            }
        }

        /// <summary>
        /// Writes a block of bytes to the stream using data from a buffer.
        /// </summary>
        public void Write(byte[] aBuffer) {
            // Writes the whole buffer from index 0.
            Write(aBuffer, 0, aBuffer.Length);
        }

        /// <summary>
        /// Reads a block of bytes from the stream into a buffer.
        /// </summary>
        public void Read(byte[] aBuffer, Int64 nStartIndex, Int64 nCount) {
            // Same Int32 limit as in Write. Larger offsets or counts fall back to one ReadByte per
            // element.
            if (nCount <= Int32.MaxValue && nStartIndex <= Int32.MaxValue) {
                int nDone = 0;
                while (nDone < (int)nCount) {
                    int nRead = base.Read(aBuffer, (int)nStartIndex + nDone, (int)nCount - nDone);
                    if (nRead == 0) {
                        throw new System.IO.EndOfStreamException();
                    }
                    nDone += nRead;
                }
            } else {
                for (Int64 i = nStartIndex; i < nStartIndex + nCount; i++) {
                    aBuffer[i] = (byte)ReadByte();
                }
            }
        }

        /// <summary>
        /// Reads a block of bytes from the stream into a buffer.
        /// </summary>
        public void Read(byte[] aBuffer, Int64 nCount) {
            // Fills the buffer from index 0.
            Read(aBuffer, 0, nCount);
        }

    }

}
