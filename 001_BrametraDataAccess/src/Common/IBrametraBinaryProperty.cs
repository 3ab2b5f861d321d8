namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A property value held as one byte array; BrametraBinaryPropertyDefinition saves it as
    /// base64.
    /// </summary>
    internal interface IBrametraBinaryProperty
    {
        byte[] Binary { get; set; }
    }
}
