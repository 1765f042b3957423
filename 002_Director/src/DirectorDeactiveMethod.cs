/*
 * Three-member enum offering Nothing, Restart and Stop as deactivation choices.
 */
namespace Director
{
	public enum DirectorDeactiveMethod
	{
		Nothing,
		Restart,
		Stop,
	}
}
