namespace Belririo.Security
{
	/// <summary>
	/// Represents result of password validating.
	/// </summary>
	public enum PasswordValidationResult
	{ 
		/// <summary>
		/// Password is OK.
		/// </summary>
		OK,
		
		/// <summary>
		/// Password is invalid - key is not right. 
		/// </summary>
		Invalid,
		
		/// <summary>
		/// Password is too short.
		/// </summary>
		TooShort
	}
}
