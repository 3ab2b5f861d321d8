namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Sensitivity of an item (PidTagSensitivity).
    /// </summary>
    public enum BrametraSensitivity
    {
        Normal = 0,
        Personal = 1,
        Private = 2,
        Confidential = 3
    }
}
