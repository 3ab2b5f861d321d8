using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// To-do state of an item (PidTagToDoItemFlags).
    /// </summary>
    [Flags]
    public enum BrametraToDoItemFlags
    {
        None = 0,
        TimeFlagged = 1,
        RecipientFlagged = 8
    }
}
