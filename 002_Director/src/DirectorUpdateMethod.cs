/*
 * Two-member enum choosing between Update and LateUpdate as the update method.
 */
namespace Director
{
	public enum DirectorUpdateMethod
	{
		Update,
		LateUpdate
	}
}
