namespace CoreFoundation.Commands
{
    /// <summary>
    /// Can execute event handler.
    /// </summary>
	public delegate void CanExecuteEventHandler(CanExecuteEventArgs e);
}
