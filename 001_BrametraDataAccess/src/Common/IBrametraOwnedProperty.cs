using System.Dynamic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Implemented by items that belong to a service object, so code can reach the owner from the
    /// item.
    /// </summary>
    interface IBrametraOwnedProperty
    {
        BrametraServiceObject Owner { get; set; }
    }
}
