namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Internal representation of a complex property whose value is contained in an element of its
    /// own, such as the organizer of a meeting.
    /// </summary>
    /// <typeparam name="TPropertyValue">Complex property value type.</typeparam>
    internal class BrametraContainedPropertyDefinition<TPropertyValue> : BrametraComplexPropertyDefinition<TPropertyValue> where TPropertyValue : BrametraComplexProperty, new()
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name.</param>
        internal BrametraContainedPropertyDefinition(string name)
            : base(name)
        {
        }
    }
}
