using System;
using DomainLayer.DirectAssetAccessor;

namespace DomainLayer.SimpleAssetAccessor
{
    /// <summary>
    /// Gets an asset by its destination alone.
    /// </summary>
    public interface ISimpleAssetAccessor
    {
        IObservable<AssetAccessResult<T>> GetAsset<T>(string destination, SimplePriority priority = SimplePriority.Normal);
    }
}
