namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Item type ids (RItemTypeDescriptor) the code counter treats apart.
    /// </summary>
    public enum ItemTypeEnum : byte
    {
        Box = 14,
    }
}
