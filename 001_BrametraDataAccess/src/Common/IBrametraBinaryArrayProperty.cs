namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A property value held as an array of byte arrays; BrametraBinaryArrayPropertyDefinition
    /// saves each entry as its own base64 element.
    /// </summary>
    internal interface IBrametraBinaryArrayProperty
    {
        byte[][] BinaryArray { get; set; }
    }
}
