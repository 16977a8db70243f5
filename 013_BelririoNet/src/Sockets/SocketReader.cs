namespace Belririo.Net.Sockets
{
	using System;
	using System.Net.Sockets;
	using System.Text;

	/// <summary>
	/// Summary description for SocketReader.
	/// </summary>
	public class SocketReader : Socket
	{
		/// <summary>
		/// Adds no state of its own; sockets are created exactly as with Socket.
		/// </summary>
		public SocketReader(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType) : base(addressFamily, socketType, protocolType)
		{
		}

		/// <summary>
		/// Reads a line from the socket.  
		/// </summary>
		/// <returns>Returns everything read from the socket up to and including \r\n</returns>
		/// <remarks>Uses the Receive Timeout property for checking if socket is dead.  If the entire line hasn't been read
		/// by the time of the timeout, it throws a timeout exception.</remarks>
		public string ReadLine()
		{
			// Each received byte becomes one char, so bytes above 127 map straight to the matching
			// code point with no text decoding.
			StringBuilder returnValue = new StringBuilder();
			
			// states of CRLF recognition
			int state = 0;

			byte[] oneByteBuffer = new byte[1];

			// create initial TimeOut time
			DateTime receiveTimeout = System.DateTime.Now.AddMilliseconds((int) this.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout));

			while ( 2 > state )
			{
				// A zero-byte result is treated as "nothing yet": the loop keeps polling until the
				// deadline passes.
				if ( 0 == this.Receive(oneByteBuffer) )
				{
					if (receiveTimeout.CompareTo( System.DateTime.Now ) < 0)
					{
						// we are done waiting, throw exception.
						throw new SocketException((int) SocketErrorCodes.TimedOut);
					}
					// Polling interval; with a 1000 ms receive timeout that is about ten retries
					// before giving up.
					System.Threading.Thread.Sleep(100);
				}
				else
				{
					if (oneByteBuffer[0] == (byte) '\r')
					{
						// A second CR stays in state 1, so "\r\r\n" still ends the line.
						state = 1;
					}
					else if(oneByteBuffer[0] == (byte) '\n' && 1 == state)
					{
						state = 2;
					}
					else
					{
						state = 0;
					}
					// append to general output
					returnValue.Append((char) oneByteBuffer[0]);

					// reset clock
					receiveTimeout = System.DateTime.Now.AddMilliseconds((int) this.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout));

				} // end else we got one byte.
			} // we found end of line
			
			// The CRLF terminator is included in the returned string.
			return returnValue.ToString();
		}

		/// <summary>
		/// Read everything left to be read from the socket, stopping when nothing left or socket times out
		/// </summary>
		/// <returns>everything read from socket until receive timeout</returns>
		/// <remarks>Socket is left in unknown state.</remarks>
		public string ReadRests()
		{
			// call sub function with default 100 millisecond timeout
			return this.ReadRests(100);
		}

		/// <summary>
		/// Read everything left to be read from the socket, stopping when nothing left or socket times out
		/// </summary>
		/// <returns>everything read from socket until receive timeout</returns>
		/// <remarks>Socket is left in unknown state.</remarks>
		public string ReadRests(int nTimeOutForUse)
		{
			// Saved so the caller's timeout can be put back after the drain.
			object oOldTimeout = this.GetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout );

			StringBuilder returnValue = new StringBuilder();
			// The short timeout makes Receive give up quickly once nothing more is waiting; that
			// timeout is what ends the drain.
			this.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, nTimeOutForUse);
			
			byte[] oneByteBuffer = new byte[1];
			
			try
			{
				// Stops on the first zero-byte read or when the socket reports a timeout.
				while ( this.Receive(oneByteBuffer) == (int)oneByteBuffer.Length )
				{
					returnValue.Append((char) oneByteBuffer[0]);
				}
			}
			catch(SocketException exc)
			{
				// if error is not timeout (Mono reports a receive timeout as WouldBlock), send it along to the caller
				if( (int) SocketErrorCodes.TimedOut != exc.ErrorCode && SocketError.WouldBlock != exc.SocketErrorCode )
					throw exc;
			}

			// Restores the timeout saved before the drain.
			this.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int) oOldTimeout);
			
			return returnValue.ToString();
		}

		/// <summary>
		/// Accepts 64-bit offset and count. When both fit in an int it is a single Receive call;
		/// otherwise bytes are read one at a time.
		/// </summary>
		public long Receive( byte[] aBuffer, long nOffset, long nCount, SocketFlags eFlags )
		{
			if ( nCount <= int.MaxValue && nOffset <= int.MaxValue )
				return base.Receive( aBuffer, (int) nOffset, (int) nCount, eFlags);
			else
			{
				byte[] aByteBuffer = new byte[1];
				long nTrueOffset;

				// Reads at most nCount bytes and stops early on the first zero-byte read.
				for( nTrueOffset = nOffset; nTrueOffset < ( nOffset + nCount ) ; nTrueOffset++ )
				{
					if( 0 == base.Receive( aByteBuffer, 0, 1, eFlags ) )
					{
						// nothing more to read
						break;
					}
					else
					{
						aBuffer[nTrueOffset] = aByteBuffer[0];
					}
				}
				// Number of bytes actually stored, for example 3 if the fourth read returned
				// nothing.
				return nTrueOffset - nOffset;
			}
		}
		
	}	// End of SocketReader
}	// End of Belririo.Net.Sockets
