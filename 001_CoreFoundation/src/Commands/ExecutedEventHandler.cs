namespace CoreFoundation.Commands
{
    /// <summary>
    /// Execute event handler.
    /// </summary>
	public delegate void ExecutedEventHandler(ExecutedEventArgs e);
}
