/*
 * Tells whether and how the machine reaches the internet and dials the default Windows dial-up
 * entry when it doesn't, through WinINet calls and a registry lookup. The static checks read
 * InternetGetConnectedState, and GetDefaultConnectoid reads the registry. A ConnectionToInternet
 * instance holds the handle returned by InternetDial, so DialDefault and Hangup share it and must
 * run on the same object. Network failures can be reported with NetworkException and its subclass
 * InvalidServerNameException.
 */
namespace Belririo.Net
{
	using System;
	using System.Runtime.Serialization;
	using System.Runtime.InteropServices;
	using System.Net.Sockets;
	using Microsoft.Win32;

	/// <summary>
	/// An exception type for network problems
	/// </summary>
	[Serializable()] 
	public class NetworkException : Exception 
	{
		#region Construction
		/// <summary>
		/// Parameterless constructor, so the exception can be thrown without a message or inner
		/// exception.
		/// </summary>
		public NetworkException() {}
		/// <summary>
		/// Constructor called when deserializing our object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected NetworkException(SerializationInfo info,StreamingContext context) : base(info, context) 
		{
		}
		#endregion
	} //End of NetworkException

	/// <summary>
	/// An exception type for network problems
	/// </summary>
	[Serializable()] 
	public class InvalidServerNameException : NetworkException 
	{
		#region Construction
		/// <summary>
		/// Parameterless constructor; it can also be caught as a NetworkException.
		/// </summary>
		public InvalidServerNameException() {}
		/// <summary>
		/// Constructor called when deserializing our object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected InvalidServerNameException(SerializationInfo info,StreamingContext context) : base(info, context) 
		{
		}
		#endregion
	} //End of InvalidServerNameException

	#region WinAPI Enums (RAS)
	/// <summary>
	/// Numeric values match the RAS error codes that InternetDial returns, and its extern
	/// declaration uses this enum as its return type.
	/// </summary>
	public enum RASErrors : int
	{
		/// <summary>
		/// Only the first member has an explicit value; each later member is one higher than the
		/// one before, so INVALID_PORT_HANDLE is 601 and PORT_ALREADY_OPEN is 602.
		/// </summary>
		PENDING = 600,
		INVALID_PORT_HANDLE,
		PORT_ALREADY_OPEN,
		BUFFER_TOO_SMALL,
		WRONG_INFO_SPECIFIED,
		CANNOT_SET_PORT_INFO,
		PORT_NOT_CONNECTED,
		EVENT_INVALID,
		DEVICE_DOES_NOT_EXIST,
		DEVICETYPE_DOES_NOT_EXIST,
		BUFFER_INVALID,
		ROUTE_NOT_AVAILABLE,
		ROUTE_NOT_ALLOCATED,
		INVALID_COMPRESSION_SPECIFIED,
		OUT_OF_BUFFERS,
		PORT_NOT_FOUND,
		ASYNC_REQUEST_PENDING,
		ALREADY_DISCONNECTING,
		PORT_NOT_OPEN,
		PORT_DISCONNECTED,
		NO_ENDPOINTS,
		CANNOT_OPEN_PHONEBOOK,
		CANNOT_LOAD_PHONEBOOK,
		CANNOT_FIND_PHONEBOOK_ENTRY,
		CANNOT_WRITE_PHONEBOOK,
		CORRUPT_PHONEBOOK,
		CANNOT_LOAD_STRING,
		KEY_NOT_FOUND,
		DISCONNECTION,
		REMOTE_DISCONNECTION,
		HARDWARE_FAILURE,
		USER_DISCONNECTION,
		INVALID_SIZE,
		PORT_NOT_AVAILABLE,
		CANNOT_PROJECT_CLIENT,
		UNKNOWN,
		WRONG_DEVICE_ATTACHED,
		BAD_STRING,
		REQUEST_TIMEOUT,
		CANNOT_GET_LANA,
		NETBIOS_ERROR,
		SERVER_OUT_OF_RESOURCES,
		NAME_EXISTS_ON_NET,
		SERVER_GENERAL_NET_FAILURE,
		MSG_ALIAS_NOT_ADDED,
		AUTH_INTERNAL,
		RESTRICTED_LOGON_HOURS,
		ACCT_DISABLED,
		PASSWD_EXPIRED,
		NO_DIALIN_PERMISSION,
		SERVER_NOT_RESPONDING,
		FROM_DEVICE,
		UNRECOGNIZED_RESPONSE,
		MACRO_NOT_FOUND,
		MACRO_NOT_DEFINED,
		MESSAGE_MACRO_NOT_FOUND,
		DEFAULTOFF_MACRO_NOT_FOUND,
		FILE_COULD_NOT_BE_OPENED,
		DEVICENAME_TOO_LONG,
		DEVICENAME_NOT_FOUND,
		NO_RESPONSES,
		NO_COMMAND_FOUND,
		WRONG_KEY_SPECIFIED,
		UNKNOWN_DEVICE_TYPE,
		ALLOCATING_MEMORY,
		PORT_NOT_CONFIGURED,
		DEVICE_NOT_READY,
		READING_INI_FILE,
		NO_CONNECTION,
		BAD_USAGE_IN_INI_FILE,
		READING_SECTIONNAME,
		READING_DEVICETYPE,
		READING_DEVICENAME,
		READING_USAGE,
		READING_MAXCONNECTBPS,
		READING_MAXCARRIERBPS,
		LINE_BUSY,
		VOICE_ANSWER,
		NO_ANSWER,
		NO_CARRIER,
		NO_DIALTONE,
		IN_COMMAND,
		WRITING_SECTIONNAME,
		WRITING_DEVICETYPE,
		WRITING_DEVICENAME,
		WRITING_MAXCONNECTBPS,
		WRITING_MAXCARRIERBPS,
		WRITING_USAGE,
		WRITING_DEFAULTOFF,
		READING_DEFAULTOFF,
		EMPTY_INI_FILE,
		AUTHENTICATION_FAILURE,
		PORT_OR_DEVICE,
		NOT_BINARY_MACRO,
		DCB_NOT_FOUND,
		STATE_MACHINES_NOT_STARTED,
		STATE_MACHINES_ALREADY_STARTED,
		PARTIAL_RESPONSE_LOOPING,
		UNKNOWN_RESPONSE_KEY,
		RECV_BUF_FULL,
		CMD_TOO_LONG,
		UNSUPPORTED_BPS,
		UNEXPECTED_RESPONSE,
		INTERACTIVE_MODE,
		BAD_CALLBACK_NUMBER,
		INVALID_AUTH_STATE,
		WRITING_INITBPS,
		X25_DIAGNOSTIC,
		ACCT_EXPIRED,
		CHANGING_PASSWORD,
		OVERRUN,
		RASMAN_CANNOT_INITIALIZE,
		BIPLEX_PORT_NOT_AVAILABLE,
		NO_ACTIVE_ISDN_LINES,
		NO_ISDN_CHANNELS_AVAILABLE,
		TOO_MANY_LINE_ERRORS,
		IP_CONFIGURATION,
		NO_IP_ADDRESSES,
		PPP_TIMEOUT,
		PPP_REMOTE_TERMINATED,
		PPP_NO_PROTOCOLS_CONFIGURED,
		PPP_NO_RESPONSE,
		PPP_INVALID_PACKET,
		PHONE_NUMBER_TOO_LONG,
		IPXCP_NO_DIALOUT_CONFIGURED,
		IPXCP_NO_DIALIN_CONFIGURED,
		IPXCP_DIALOUT_ALREADY_ACTIVE,
		ACCESSING_TCPCFGDLL,
		NO_IP_RAS_ADAPTER,
		SLIP_REQUIRES_IP,
		PROJECTION_NOT_COMPLETE,
		PROTOCOL_NOT_CONFIGURED,
		PPP_NOT_CONVERGING,
		PPP_CP_REJECTED,
		PPP_LCP_TERMINATED,
		PPP_REQUIRED_ADDRESS_REJECTED,
		PPP_NCP_TERMINATED,
		PPP_LOOPBACK_DETECTED,
		PPP_NO_ADDRESS_ASSIGNED,
		CANNOT_USE_LOGON_CREDENTIALS,
		TAPI_CONFIGURATION,
		NO_LOCAL_ENCRYPTION,
		NO_REMOTE_ENCRYPTION,
		REMOTE_REQUIRES_ENCRYPTION,
		IPXCP_NET_NUMBER_CONFLICT,
		INVALID_SMM,
		SMM_UNINITIALIZED,
		NO_MAC_FOR_PORT,
		SMM_TIMEOUT,
		BAD_PHONE_NUMBER,
		WRONG_MODULE,
		INVALID_CALLBACK_NUMBER,
		SCRIPT_SYNTAX,
		HANGUP_FAILED,
		BUNDLE_NOT_FOUND,
		CANNOT_DO_CUSTOMDIAL,
		DIAL_ALREADY_IN_PROGRESS,
		RASAUTO_CANNOT_INITIALIZE,
		CONNECTION_ALREADY_SHARED,
		SHARING_CHANGE_FAILED,
		SHARING_ROUTER_INSTALL,
		SHARE_CONNECTION_FAILED,
		SHARING_PRIVATE_INSTALL,
		CANNOT_SHARE_CONNECTION,
		NO_SMART_CARD_READER,
		SHARING_ADDRESS_EXISTS,
		NO_CERTIFICATE,
		SHARING_MULTIPLE_ADDRESSES,
		FAILED_TO_ENCRYPT,
		BAD_ADDRESS_SPECIFIED,
		CONNECTION_REJECT,
		CONGESTION,
		INCOMPATIBLE,
		NUMBERCHANGED,
		TEMPFAILURE,
		BLOCKED,
		DONOTDISTURB,
		OUTOFORDER,
		UNABLE_TO_AUTHENTICATE_SERVER,
		SMART_CARD_REQUIRED,
		INVALID_FUNCTION_FOR_ENTRY,
		CERT_FOR_ENCRYPTION_NOT_FOUND,
		SHARING_RRAS_CONFLICT,
		SHARING_NO_PRIVATE_LAN,
		NO_DIFF_USER_AT_LOGON,
		NO_REG_CERT_AT_LOGON,
		OAKLEY_NO_CERT,
		OAKLEY_AUTH_FAIL,
		OAKLEY_ATTRIB_FAIL,
		OAKLEY_GENERAL_PROCESSING,
		OAKLEY_NO_PEER_CERT,
		OAKLEY_NO_POLICY,
		OAKLEY_TIMED_OUT,
		OAKLEY_ERROR,
		UNKNOWN_FRAMED_PROTOCOL,
		WRONG_TUNNEL_TYPE,
		UNKNOWN_SERVICE_TYPE,
		CONNECTING_DEVICE_NOT_FOUND,
		NO_EAPTLS_CERTIFICATE,
		SHARING_HOST_ADDRESS_CONFLICT,
		AUTOMATIC_VPN_FAILED,
		VALIDATING_SERVER_CERT
	};


	/// <summary>
	/// Flag bits passed to InternetDial; values are powers of two so they can be combined with
	/// bitwise OR.
	/// </summary>
	public enum InternetDialFlags : int
	{
		NONE						= 0,
		FORCE_ONLINE				= 1,
		FORCE_UNATTENDED			= 2,
		FORCE_PROMPT				= 8192,
		SHOW_OFFLINE				= 16384,
		UNATTENDED					= 32768
	};

	public enum InternetAutodialFlags : int
	{
		NONE						= 0,
		FORCE_ONLINE				= 1,
		FORCE_UNATTENDED			= 2,
		FAILIFSECURITYCHECK			= 4,
		OVERRIDE_NET_PRESENT		= 8
	};

	/// <summary>
	/// Bits set by InternetGetConnectedState; several can be set at once, so callers test single
	/// bits with a mask.
	/// </summary>
	public enum InternetConnectedStateFlags : int
	{
		MODEM						= 1, 
		LAN							= 2, 
		PROXY						= 4, 
		MODEM_BUSY					= 8,
		RAS_INSTALLED				= 16,
		OFFLINE						= 32,
		CONFIGURED					= 64
	}
	#endregion

	public class ConnectionToInternet
	{
		[DllImport("wininet.dll")]
		private static extern int InternetAutodial(InternetAutodialFlags nState, int nHwndParent);

		[DllImport("wininet.dll")]
		private static extern bool InternetAutodialHangup(int nReserved);

		[DllImport("wininet.dll")]
		private static extern bool InternetGetConnectedState(ref InternetConnectedStateFlags nFlags, int nReserved);

		/// <summary>
		/// EntryPoint picks the ANSI export, which matches the ANSI string marshalling DllImport
		/// uses by default.
		/// </summary>
		[DllImport("wininet.dll", EntryPoint = "InternetDialA")]
		private static extern RASErrors InternetDial(int nHwndParent, string strConnectoid, InternetDialFlags nFlags, ref int nConnection, int nReserved);

		[DllImport("wininet.dll")]
		private static extern int InternetHangUp(int nConnection, int nReserved);

		[DllImport("wininet.dll", EntryPoint = "InternetCheckConnectionA")]
		private static extern bool InternetCheckConnection(string strURL, int nFlags, int nReserved);

		/// <summary>
		/// Parent window passed to InternetDial; zero when built with the parameterless
		/// constructor.
		/// </summary>
		private int m_nHWND;
		/// <summary>
		/// Dial handle written by InternetDial through ref. A value above zero means this object
		/// has a live dial-up connection, and Hangup resets it to zero.
		/// </summary>
		private int m_nConnection;

		public ConnectionToInternet()
		{
			m_nHWND			= 0;
			m_nConnection	= 0;
		}

		public ConnectionToInternet(int nHNWD)
		{
			m_nHWND			= nHNWD;
			m_nConnection	= 0;
		}

		public static bool Connected()
		{
			// The OFFLINE start value is only a placeholder, because the call writes the real
			// flags through the ref parameter.
			InternetConnectedStateFlags nConnectedState = InternetConnectedStateFlags.OFFLINE;
			bool i = InternetGetConnectedState(ref nConnectedState, 0);
			// Only the API's boolean result is returned; the flags are read and then ignored.
			return i;
		}

		public static bool IsLANConnection()
		{
			InternetConnectedStateFlags nConnectedState = InternetConnectedStateFlags.OFFLINE;
			bool i = InternetGetConnectedState(ref nConnectedState, 0);
			// Tests only the LAN bit. For example, flags 6 (LAN | PROXY) give 6 & 2 = 2, which is
			// above zero, so the result is true. If the API call fails, the result is false
			// whatever the flags hold.
			return i && ((((int) nConnectedState) & ((int)InternetConnectedStateFlags.LAN)) > 0);
		}

		public static bool IsModemConnection()
		{
			InternetConnectedStateFlags nConnectedState = InternetConnectedStateFlags.OFFLINE;
			bool i = InternetGetConnectedState(ref nConnectedState, 0);
			// Same mask test as IsLANConnection, using the MODEM bit (1).
			return i && ((((int) nConnectedState) & ((int)InternetConnectedStateFlags.MODEM)) > 0);
		}

		public static bool CheckConnectionToServer(string strServerName)
		{
			return true;
		}

		public static string GetDefaultConnectoid()
		{
			try
			{
				// If any key in the chain is missing, OpenSubKey returns null and the next call
				// throws. A value that isn't a string makes the cast throw. The catch turns both
				// cases into null. A missing value makes GetValue return null, which also comes
				// back as null.
				String strConnectoidName = (String) Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("RAS AutoDial").OpenSubKey("Default").GetValue("DefaultInternet");
				return strConnectoidName;
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns true at once if the server check passes. Otherwise it returns false when a modem
		/// link is already up, because dialing again would not help, and it dials the default entry
		/// only when no modem link exists.
		/// </summary>
		public bool MakeConnectionToServer(string strServerName)
		{
			if(CheckConnectionToServer(strServerName))
			{
				// Connection is good to server
				return true;
			}
			else
			{
				if(IsModemConnection())
				{
					// We have a modem connection and can't hit the server: server may not exist
					return false;
				}
				else
				{
					return DialDefault();
				}
			}
		}

		public bool DialDefault()
		{
			// An existing modem connection counts as success without dialing, and m_nConnection
			// stays unchanged.
			if(IsModemConnection())
			{
				// We don't need to dial we can hit the internet
				return true;
			}

			String strConnectoidName = GetDefaultConnectoid();
			// Null means the registry had no usable default entry, so there is nothing to dial.
			if(strConnectoidName == null)
			{
				// No default connection set in windows
				return false;
			}

			// FORCE_UNATTENDED dials without prompting the user. The returned RASErrors value is
			// not read; success is judged only by the handle written into m_nConnection.
			InternetDial(m_nHWND, strConnectoidName, InternetDialFlags.FORCE_UNATTENDED, ref m_nConnection, 0);
			// A handle of zero or less means no connection was made. A failed attempt returns
			// false and leaves whatever value the API wrote.
			if(m_nConnection <= 0)
			{
				// Couldn't connect
				return false;
			}

			return true;
		}

		public void Hangup()
		{
			// The guard makes Hangup a no-op when nothing was dialed, or when it has already hung
			// up. This also covers the case where DialDefault returned true because of an existing
			// modem link.
			if(m_nConnection > 0)
			{
				InternetHangUp(m_nConnection, 0);
				// Resetting to zero stops a second Hangup from closing the same handle again, and
				// nConnection then reports no connection.
				m_nConnection = 0;
			}
		}

		/// <summary>
		/// Read-only view of the dial handle; it is zero after construction and after Hangup.
		/// </summary>
		public int nConnection
		{
			get {return m_nConnection;}
		}
	} // End of ConnectionToInternet class

} // End of Belririo.Net namespace
