/*
 * Three-member enum offering Nothing, Disable and Destroy as stop choices.
 */
namespace Director
{
	public enum DirectorStopMethod
	{
		Nothing,
		Disable,
		Destroy,
	}
}
