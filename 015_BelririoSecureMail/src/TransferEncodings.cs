namespace Belririo.SecureMail
{
	/// <summary>
	/// Specifies the content transfer encodings listed in RFC 2045
	/// 
	/// We do not include the x-token transferencoding.
	/// </summary>
	public enum TransferEncodings
	{
		/// <summary>
		/// Transfer encoding of type 7bit
		/// </summary>
		Bit7,
		
		/// <summary>
		/// Transfer encoding of type 8bit
		/// </summary>
		Bit8,

		/// <summary>
		/// Transfer encoding of type binary
		/// </summary>
		Binary,
		
		/// <summary>
		/// Transfer encoding of type base64
		/// </summary>
		Base64,

		/// <summary>
		/// Transfer encoding of type quoted-printable
		/// </summary>
		QuotedPrintable,
	}
}
