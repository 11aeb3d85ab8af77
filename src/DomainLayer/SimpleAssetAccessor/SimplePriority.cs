namespace DomainLayer.SimpleAssetAccessor
{
    /// <summary>
    /// The queue serves the lower value first.
    /// </summary>
    public enum SimplePriority
    {
        Immediate = 0,
        Normal = 1
    }
}
