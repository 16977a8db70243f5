// 
//	An enum type for socket errors from: 
//		http://msdn.microsoft.com/archive/default.asp?url=/archive/en-us/sdkdoc/winsock/winsock/windows_sockets_error_codes_2.asp
//

namespace Belririo.Net.Sockets
{
	/// <summary>
	/// Values are Winsock error numbers, compared against SocketException.ErrorCode.
	/// </summary>
	public enum SocketErrorCodes : int
	{
		TimedOut = 10060
	} // End of SocketErrorCodes

} // End of Sockets
