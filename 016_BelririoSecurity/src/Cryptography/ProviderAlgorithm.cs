namespace Belririo.Security.Cryptography
{
	/// <summary>
	/// Symmetric encryption algorithm.
	/// </summary>
	public enum ProviderAlgorithm
	{
		/// <summary>
		///  DES encryption algorithm 
		/// </summary>
		DES, 
		
		/// <summary>
		///  RC2 encryption algorithm 
		/// </summary>
		RC2
	}
}
