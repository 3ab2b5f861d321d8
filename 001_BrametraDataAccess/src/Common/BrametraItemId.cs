namespace Brametra.DataAccess.Common
{
	/// <summary>
	/// This is an empty marker type. Concrete item ids derive from it.
	/// </summary>
	public class BrametraItemId : BrametraComplexProperty
	{
    }
}
