namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A message about a meeting: a request, a response or a cancellation.
    /// </summary>
    interface IBrametraMeetingMessage : IBrametraEmailMessage
    {
        string Where { get; set; }
    }
}
