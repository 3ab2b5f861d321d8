using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// The cancellation of a meeting; its times and place are read-only.
    /// </summary>
    interface IBrametraMeetingCancellation : IBrametraMeetingMessage
    {
        DateTime Start { get; }
        DateTime End { get; }
        string Location { get; }
    }
}
