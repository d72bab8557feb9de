namespace InputDevice
{
	/// <summary>
	/// Outcome of the last capture, shown through ShortcutInput.Error.
	/// </summary>
	public enum Errors
	{
		OK,
		InvalidShortcut,
		EngineIsNotReady
	}
}
