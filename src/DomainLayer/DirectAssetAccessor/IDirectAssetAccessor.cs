using System;
using DataAccessLayer;

namespace DomainLayer.DirectAssetAccessor
{
    /// <summary>
    /// Gets an asset of type T for a request, decoded, with its status.
    /// </summary>
    public interface IDirectAssetAccessor
    {
        IObservable<AssetAccessResult<T>> GetAsset<T>(RequestDescription request, int priority = 0);
        bool ChangePriority(RequestDescription request, int priority);
        void Clear();
    }
}
