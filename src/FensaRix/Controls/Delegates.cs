namespace FensaRix.Controls
{
	/// <summary>
	/// Handler signatures for the events these controls raise; the raising control is always the
	/// sender.
	/// </summary>
	public delegate void DisplayControlErrorDelegate(object sender, ControlErrorEventArgs e);
	public delegate void FileNameRequestDelegate(object sender, FileNameRequestEventArgs e);
	public delegate void UpdateTestStatusDelegate(object sender, TestStatusEventArgs e);
	public delegate void EntryControlCompleteDelegate(object sender, EntryControlCompleteEventArgs e);
}
