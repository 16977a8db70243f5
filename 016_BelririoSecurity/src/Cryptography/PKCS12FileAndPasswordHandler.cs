namespace Belririo.Security.Cryptography
{
	/// <summary>
	/// Entering method for PKCS12 file and password.
	/// </summary>
	public delegate string PKCS12FileAndPasswordHandler(ref string strTriedPassword);
}
