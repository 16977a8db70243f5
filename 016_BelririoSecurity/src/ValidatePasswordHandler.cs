namespace Belririo.Security
{
	/// <summary>
	/// Handles validating password.
	/// </summary>
	public delegate PasswordValidationResult ValidatePasswordHandler( string strTriedPassword );
}
