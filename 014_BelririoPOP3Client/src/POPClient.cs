/*
 * Implements a POP3 client over one TCP socket. Connect logs in with USER and PASS, then runs
 * STAT, UIDL and LIST to fill the message count, the number-to-UID map and the number-to-size map.
 * Each command writes an ASCII line, and CheckResponse reads the reply line, stores it as
 * LastMessageFromServer and parses any multi-line listing. Retrieve sizes its buffer from the LIST
 * size map and reads raw bytes until the CRLF.CRLF terminator. Disconnect, Noop, Reset, Retrieve,
 * Statistics, List and Delete serialize on one lock object, and a successful QUIT closes and
 * rebuilds the socket so Connect can run again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;

using Belririo.Net.Sockets;

namespace Belririo.POP3.Client
{
	public class POPClient
	{
		//	Member variables	
		//
		private SocketReader	m_oSocket = null;
		private string			m_strLastMessageFromServer = "";
		/// <summary>
		/// Stays -1 until the first Retrieve; it then counts every byte received for the current or
		/// last message, terminator included.
		/// </summary>
		private long			m_nDownloadedBytes = -1;
		/// <summary>
		/// Shared by the command methods so that one command's request and reply are not
		/// interleaved with another's.
		/// </summary>
		private object			WorkingLockObject = new object();

		/// <summary>
		/// Socket timeouts are in milliseconds, so both values mean 10 seconds.
		/// </summary>
		private static readonly int		RECEIVE_TIME_OUT	= 10000;	//	10 second
		private static readonly int		SEND_TIME_OUT		= 10000;	//	10 second
		/// <summary>
		/// Parses a UIDL line such as "1 abc" into group 1 "1" (message number) and group 2 "abc"
		/// (first non-space token).
		/// </summary>
		private static Regex ResponseChecker = new Regex("^([0-9]*)\\s*(\\S*).*?$",RegexOptions.Singleline);
		/// <summary>
		/// Parses a LIST line such as "1 120" into message number "1" and size "120".
		/// </summary>
		private static Regex ListResponseChecker = new Regex("^([0-9]*)\\s*([0-9]*).*?$",RegexOptions.Singleline);
		/// <summary>
		/// -1 means STAT has not yet been parsed; GetNumberOfEmails uses that to decide whether to
		/// run Statistics.
		/// </summary>
		private int m_nNumberEmails = -1;
		/// <summary>
		/// Keyed by message number, filled by LIST and overwritten by Retrieve with the assembled
		/// length.
		/// </summary>
		private Hashtable m_oSizeMap = new Hashtable();
		private Hashtable m_oIDMap = new Hashtable();

		public POPClient()
		{	
			InitSocket();
		}
		protected void InitSocket()
		{
			// A fresh IPv4 TCP socket is built here and again after every Close, since a closed
			// socket is not reused.
			m_oSocket = new SocketReader(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			m_oSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, RECEIVE_TIME_OUT);		//	Receive timeout.
			m_oSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, SEND_TIME_OUT);			//	Send timeout.
		}

        public enum ConnectStatus
		{
			OK,
			InvalidPassword,
			InvalidUserName,
			ConnectionError,
			CommunicationError
		}

		private enum POP3Operation
		{
			Connection,
			User,
			Password,
			Quit,
			Rset,
			Stat,
			Noop,
			List,
			Retr,
			Delete,
			UID
		}

		public Hashtable oIDMap
		{
			// Exposes the live map filled by UIDL, not a copy; Connect clears it.
			get { return m_oIDMap; }
		}
	
		public string LastMessageFromServer
		{
			get{ return m_strLastMessageFromServer; }
		}
		public long BytesOfEmailDownloaded
		{
			get{ return m_nDownloadedBytes; }
		}

		//
		//	Connect to POP3 Server
		
		public ConnectStatus Connect(POP3Structure sPOP3)	
		{
			// UID entries from an earlier session are dropped before logging in again.
			m_oIDMap.Clear();
			
			if (m_oSocket.Connected)
			{
				try
				{
					Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: NOOP");
					m_oSocket.Send(ASCIIEncoding.ASCII.GetBytes("NOOP\r\n"));
					// If the old session answers +OK it is ended with QUIT so the login starts
					// cleanly; any other answer leaves the socket connected and USER is sent over
					// it.
					if (m_oSocket.ReadLine().ToUpper().StartsWith("+OK"))
					{
						Disconnect();
					}
				}
				catch(SocketException)
				{
					// A socket error on the probe discards the socket and replaces it with a new
					// one so the connect step below runs.
					m_oSocket.Close();
					InitSocket();
				}
			}
	
			if (! m_oSocket.Connected)
			{
				//  Resolve the host
				IPHostEntry hostadd = Dns.Resolve(sPOP3.Server);
				// Only the first resolved address is tried; a port of 0 or less falls back to the
				// standard POP3 port 110.
				IPEndPoint ep = new IPEndPoint(hostadd.AddressList[0], sPOP3.Port>0?sPOP3.Port:110);
	
				//  Connect to the host
				m_oSocket.Connect(ep);
	
				if (!m_oSocket.Connected)
				{
					return ConnectStatus.ConnectionError;
				}

				// The server's greeting line is read and must not start with -ERR.
				if (!CheckResponse(POP3Operation.Connection))
				{
					return ConnectStatus.ConnectionError;
				}
			}

			byte[] temp = ASCIIEncoding.ASCII.GetBytes("USER " + sPOP3.Login + "\r\n");
			Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: USER " + sPOP3.Login);
			m_oSocket.Send(temp,0,temp.Length,SocketFlags.None);

			if(!CheckResponse(POP3Operation.User))
			{
				return ConnectStatus.InvalidUserName;
			}

			temp = ASCIIEncoding.ASCII.GetBytes("PASS " + sPOP3.Password + "\r\n");
			// The password itself is kept out of the log.
			Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: PASS XXX");
			m_oSocket.Send(temp,0,temp.Length,SocketFlags.None);

			if(!CheckResponse(POP3Operation.Password))
			{
				return ConnectStatus.InvalidPassword;
			}

			// STAT and UIDL, then LIST, fill the count and both maps; a failure in either reports
			// CommunicationError although the login succeeded.
			if (!Statistics()	) return ConnectStatus.CommunicationError;
			if (!List()			) return ConnectStatus.CommunicationError;
			
			return ConnectStatus.OK;
		}
	
		public bool Disconnect()
		{
			lock(WorkingLockObject)
			{
				// Returns false without sending anything when no connection is open.
				if(! m_oSocket.Connected)
				{
					return false;
				}

				byte[] temp = ASCIIEncoding.ASCII.GetBytes("QUIT\r\n");
					
				Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: QUIT");
				m_oSocket.Send(temp,0,temp.Length,SocketFlags.None);
	
				// If QUIT is rejected the socket stays open and is not rebuilt.
				if(!CheckResponse(POP3Operation.Quit))
				{
					return false;
				}
				m_oSocket.Close();
				InitSocket();
				return true;
			}
		}

		public bool Noop()
		{
			lock(WorkingLockObject)
			{
				byte[] temp = ASCIIEncoding.ASCII.GetBytes("NOOP\r\n");

				Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: NOOP");
				m_oSocket.Send(temp,0,temp.Length,SocketFlags.None);
				if(!CheckResponse(POP3Operation.Noop))
				{
					return false;
				}
				return true;
			}
		}

		public bool Reset()
		{
			lock(WorkingLockObject)
			{
				byte[] temp = ASCIIEncoding.ASCII.GetBytes("RSET\r\n");

				Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: RSET");
				m_oSocket.Send(temp,0,temp.Length,SocketFlags.None);
				if(!CheckResponse(POP3Operation.Rset))
				{
					return false;
				}
				return true;
			}
		}
		
		
		//
		//	Retrieve a email
		
		public byte[] Retrieve(int nMsgNum)
		{
			lock(WorkingLockObject)
			{
                //  Send RETR command
                byte[] temp = ASCIIEncoding.ASCII.GetBytes("RETR " + nMsgNum.ToString() + "\r\n");

				Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: RETR " + nMsgNum.ToString());
                int nBytesSent = m_oSocket.Send(temp,0,temp.Length, SocketFlags.None);

                string strReturnMessage = m_oSocket.ReadLine();
				// Only an error status aborts; any other first line is taken as the start of the
				// message body.
				if(strReturnMessage.ToUpper().StartsWith("-ERR"))
				{
					throw new Exception("Bad answer!");
				}

				//  Define variables
				long		lBufferSize;
				byte[]		bBuffer;	

				//	Get buffer size
				try
				{
					// A missing key yields null, which Convert turns into 0, so it ends up at the
					// 4096 default below like a zero size.
					lBufferSize = Convert.ToInt64(m_oSizeMap[nMsgNum]);
				}
				catch(Exception)
				{
					lBufferSize = 4096;
				}

				if(lBufferSize == 0)
					lBufferSize = 4096;
				
				//	5 Extra for the trailing "\r\n.\r\n"
				lBufferSize += 5;

				bBuffer = new byte[lBufferSize];
				m_nDownloadedBytes = 0;

				long			nReceivedBytes = 0;
				// Holds each filled buffer in arrival order so the pieces can be joined after the
				// terminator is found.
				Queue			lstBuffers = new Queue();

				//	Keep receiving as long as we didn't found the end (The ".\r\n" part)
				//
				while(m_nDownloadedBytes < lBufferSize)
				{
					Thread.Sleep(100);

					// bBuffer starts at stream position nReceivedBytes, so the write offset is the
					// downloaded total minus that position and the count is what remains up to
					// lBufferSize.
					long nRead = m_oSocket.Receive(bBuffer,
						m_nDownloadedBytes - nReceivedBytes,
						lBufferSize -m_nDownloadedBytes,
						SocketFlags.None);
					if (nRead == 0)
					{
						throw new Exception("Connection closed before end of message!");
					}
					m_nDownloadedBytes	+= nRead;

					//	If the buffer don't end with "\r\n.\r\n", it meand the entire message isn't here.
					//	Otherwise we substract the trailing characters and assume we get the entire buffer
					//
					if(m_nDownloadedBytes - nReceivedBytes >= 5 &&
						bBuffer[m_nDownloadedBytes - nReceivedBytes - 5] == 13 &&
						bBuffer[m_nDownloadedBytes - nReceivedBytes - 4] == 10 &&
						bBuffer[m_nDownloadedBytes - nReceivedBytes - 3] == 46 &&
						bBuffer[m_nDownloadedBytes - nReceivedBytes - 2] == 13 &&
						bBuffer[m_nDownloadedBytes - nReceivedBytes - 1] == 10)
					{
						// The length is cut to drop ".\r\n" but keep the message's own final CRLF,
						// which also ends the loop; for a LIST size of 100 the buffer is 105, and
						// 105 bytes ending in CRLF.CRLF give a result of 102.
						lBufferSize = m_nDownloadedBytes - 3;
					}
					else 
					if (m_nDownloadedBytes >= lBufferSize)
					{
						//	Copy the trailing characters to the next buffer
						//
						nReceivedBytes = m_nDownloadedBytes - 5;
					
						lBufferSize += 4096;

						//	Add the buffer to the Queue so that we may build it later in an array
						//	and the previous messages won't clobber it.
						lstBuffers.Enqueue(bBuffer);

						byte[] bTemp = bBuffer;
				
						// Each follow-on buffer holds the five carried bytes plus 4096 new ones,
						// matching the 4096 added to lBufferSize.
						bBuffer						= new byte[4101];	//	4k+5
						bBuffer[0]					= bTemp[bTemp.Length - 5];
						bBuffer[1]					= bTemp[bTemp.Length - 4];
						bBuffer[2]					= bTemp[bTemp.Length - 3];
						bBuffer[3]					= bTemp[bTemp.Length - 2];
						bBuffer[4]					= bTemp[bTemp.Length - 1];
					}
				}

				// The stored size becomes the assembled length, which the next Retrieve of this
				// number uses as its buffer size.
				m_oSizeMap[nMsgNum] = lBufferSize;

				nBytesSent = 0;

				//	Create the temp buffer with the exact size of the message
				//
				byte[] lpTempRetrurnBuffer = new byte[lBufferSize];

				//	Build the temp buffer with all the previous buffers
				//
				foreach(byte[] lpBufferInQueue in lstBuffers)
				{
					// The last five bytes of every queued buffer are skipped because they were
					// copied to the start of the next one.
					for(int i = 0; i < lpBufferInQueue.Length - 5; i ++)
					{
						lpTempRetrurnBuffer[nBytesSent ++] = lpBufferInQueue[i];
					}
				}

				lstBuffers = null;
				
				//	Now add the current buffer to the sum
				for(long i = nReceivedBytes; i < lBufferSize;i ++)
				{
					// The final buffer fills the output from its own stream position
					// nReceivedBytes up to the trimmed length.
					lpTempRetrurnBuffer[i] = bBuffer[i - nReceivedBytes];
				}

				m_oSocket.ReadRests();
				
				return lpTempRetrurnBuffer;
			}
		}
	
		
		//
		//	Number of Messages and size of maildrop
		//
		public bool Statistics()
		{
			lock(WorkingLockObject)
			{
				byte[] temp = ASCIIEncoding.ASCII.GetBytes("STAT\r\n");

				Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: STAT");
				m_oSocket.Send(temp,0,temp.Length,SocketFlags.None);

				if(!CheckResponse(POP3Operation.Stat))
				{
					return false;
				}

				temp = ASCIIEncoding.ASCII.GetBytes("UIDL\r\n");

				Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: UIDL");
				m_oSocket.Send(temp,0,temp.Length,SocketFlags.None);
				// Waits one second after UIDL before reading its reply.
				Thread.Sleep(1000);

				if(!CheckResponse(POP3Operation.UID))
				{
					return false;
				}

				return true;
			}
		}

		public bool List()
		{
			lock(WorkingLockObject)
			{
				byte[] temp = ASCIIEncoding.ASCII.GetBytes("LIST\r\n");

				Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: LIST");
				m_oSocket.Send(temp,0,temp.Length,SocketFlags.None);

				if(!CheckResponse(POP3Operation.List))
				{
					return false;
				}

				return true;
			}
		}

		public bool Delete(int nMsg)
		{
			lock(WorkingLockObject)
			{
				byte[] temp = ASCIIEncoding.ASCII.GetBytes("DELE " + nMsg.ToString() + "\r\n");

				Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"->POP3: DELE " + nMsg.ToString());
				m_oSocket.Send(temp,0,temp.Length,SocketFlags.None);
				// Waits two seconds after DELE before reading its reply.
				Thread.Sleep(2000);
                				
				if(!CheckResponse(POP3Operation.Delete))
				{
					return false;
				}
				return true;
			}
		}

		public int GetNumberOfEmails()
		{
			if(m_nNumberEmails < 0)
			{
				// The return value of Statistics is ignored, so the result is still -1 if STAT
				// fails.
				Statistics();
			}
			return m_nNumberEmails;
		}

		public string GetMessageUID(int nIndex)
		{
			//	Check the messages
			//
			if(m_oIDMap.Count != m_nNumberEmails)
			{
				Statistics();
			}
			return (string)m_oIDMap[nIndex];
		}

		public int GetSizeOfMail(int Index)
		{
			// The size map is reloaded with LIST when its entry count differs from the STAT count.
			if(m_oSizeMap.Count != m_nNumberEmails)
			{
				List();
			}

			try
			{
				return Convert.ToInt32(m_oSizeMap[Index]);
			}
			catch(Exception)
			{
				return (int)m_oSizeMap[Index];
			}
		}

		private bool CheckResponse(POP3Operation nResponseType)
		{
			string temp = m_oSocket.ReadLine();
			// Each reply line, success or error, is kept for callers through
			// LastMessageFromServer.
			m_strLastMessageFromServer = temp;

			Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,"POP3->: "+temp.Trim());

			int s1,s2;
			string test = null;
			Match test2;
			switch(nResponseType)
			{
			case POP3Operation.Connection:
			case POP3Operation.User:
			case POP3Operation.Password:
			case POP3Operation.Quit:
			case POP3Operation.Rset:
			case POP3Operation.Noop:
			case POP3Operation.Delete:
				// Only "-ERR" at the very start of the line counts as failure; any other reply is
				// treated as success.
				if(temp.IndexOf("-ERR",0,4) != -1)
				{
					return false;
				}
				return true;
			case POP3Operation.Stat:
				if(temp.IndexOf("-ERR",0,4) != -1)
				{
					return false;
				}
				// The count is the text between the first and second spaces: "+OK 2 320" gives "
				// 2", which converts to 2.
				s1 = temp.IndexOf(" ");
				s2 = temp.IndexOf(" ",s1 + 1);
				test = temp.Substring(s1,s2 - s1);
				m_nNumberEmails = Convert.ToInt32(test);
				return true;

			case POP3Operation.UID:
				if(temp.IndexOf("-ERR",0,4) != -1)
				{
					return false;
				}
				// Listing lines are read until a line exactly equal to ".\r\n", so each line read
				// includes its CRLF.
				while(!(test = m_oSocket.ReadLine()).Equals(".\r\n"))
				{
					if((test2=ResponseChecker.Match(test))!=null)
					{
						// A repeated message number overwrites the earlier UID for that number.
						m_oIDMap[int.Parse(test2.Groups[1].Value)] = test2.Groups[2].Value;
					}
				}
				return true;

			case POP3Operation.List:
				if(temp.IndexOf("-ERR",0,4) != -1)
				{
					return false;
				}
				while(!(test = m_oSocket.ReadLine()).Equals(".\r\n"))
				{
					if((test2 = ListResponseChecker.Match(test))!=null)
					{
						// Sizes are stored as boxed ints, which GetSizeOfMail and Retrieve convert
						// back.
						m_oSizeMap[int.Parse(test2.Groups[1].Value)] = int.Parse(test2.Groups[2].Value);
					}
				}
				return true;
			}
			return true;
		}
	}
}
