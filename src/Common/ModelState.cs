/*
 * Four model states with fixed values 0 to 3; Unmodified is the enum's default value.
 */
namespace LandeRen.Foundation.Common
{
	public enum ModelState
	{
	  Unmodified = 0,
	  Dirty = 1,
	  Delete = 2,
	  New = 3,
	}
}
