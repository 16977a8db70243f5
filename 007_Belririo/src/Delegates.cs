namespace Belririo {
	/// <summary>
	/// Event called when some variable has changed.
	/// </summary>
	public delegate void ModifiedHandler();

	/// <summary>
	/// Event sended when some integer variable will be changed
	/// </summary>
	public delegate void IntHandler(int nMail);

	/// <summary>
	/// Simple event
	/// </summary>
	public delegate void VoidHandler();
}
