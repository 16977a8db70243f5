using System.IO;

using ArrayList = System.Collections.ArrayList;
using Thread = System.Threading.Thread;

namespace Belririo.IO {
    /// <summary>
    /// Belririo.IO.StreamExts static methods for streams
    /// </summary>
    public sealed class StreamExts {

        private StreamExts() { }

        /// <summary>
        /// Reads the stream to its end.
        /// </summary>
        /// <param name="oStream">Stream to read from.</param>
        public static byte[] ReadToEnd(Stream oStream) {
            // -1 means the length is unknown, so reading starts with a 128 KB buffer.
            return ReadToEnd(oStream, -1);
        }

        /// <summary>
        /// Reads the stream to its end.
        /// </summary>
        /// <param name="oStream">Stream to read from.</param>
        /// <param name="nContentLength">The content length - maybe from http headers.</param>
        public static byte[] ReadToEnd(Stream oStream, int nContentLength) {
            // By default it waits 500 ms between reads that did not fill the buffer.
            return ReadToEnd(oStream, nContentLength, 500);
        }

        /// <summary>
        /// Reads the stream to its end.
        /// </summary>
        /// <param name="oStream">Stream to read from.</param>
        /// <param name="nContentLength">The content length - maybe from http headers.</param>
        /// <param name="nSleepTime">The time in ms at witch to check for more data.</param>
        public static byte[] ReadToEnd(Stream oStream, int nContentLength, int nSleepTime) {
            int nMaxBufSize = 131072; // 128 KB
            int nWaitTime = 1; // 1 ms
            ArrayList aPreBuffer = new ArrayList();

            byte[] aBuffer;
            // nContentLength sizes only the first buffer. Every later buffer is 128 KB.
            if (nContentLength > 0) {
                aBuffer = new byte[nContentLength];
            } else {
                aBuffer = new byte[nMaxBufSize];
            }

            int nLeft = 0, nRead = 0, nAll = 0;
            nLeft = nRead = nAll = 0;
            
            // On the first pass nRead is 0, so the code sleeps before the first read. The loop
            // ends only when Read returns 0 or less.
            do {
                nAll += nRead;
                nLeft += nRead;

                // A full buffer is kept whole in aPreBuffer and a new one is started. Data is
                // still flowing then, so the wait is only 1 ms.
                if (nLeft >= aBuffer.Length) {
                    nLeft = 0;
                    aPreBuffer.Add(aBuffer);
                    aBuffer = new byte[nMaxBufSize];
                    Thread.Sleep(nWaitTime);
                } else {
                    Thread.Sleep(nSleepTime);
                }
            } while ((nRead = oStream.Read(aBuffer, nLeft, aBuffer.Length - nLeft)) > 0);

            int i = 0, a = 0, b = 0;
            // nAll counts every byte read. For example, with nContentLength 100 and 300 bytes
            // sent, the first buffer holds 100 and the second holds 200, so nAll is 300.
            byte[] aRet = new byte[nAll];
            foreach (byte[] aPreBuf in aPreBuffer) {
                for (a = 0; a < aPreBuf.Length; a++) aRet[i++] = aPreBuf[a];
            }

            // clean up
            aPreBuffer = null;

            nLeft += nRead;
            // Copies only the filled part of the last, partial buffer after the full ones.
            for (b = 0; b < nLeft; b++) aRet[i++] = aBuffer[b];

            return aRet;
        }
    }
}
