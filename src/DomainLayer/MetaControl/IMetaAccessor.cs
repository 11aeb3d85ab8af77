/*
 * Declares lookups of estates, tour descriptions and tour data, each returning an observable
 * access result and taking a force directive; the first two also take a portfolio flag.
 */
using System;
using DataAccessLayer;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.MetaControl.DataTypes;

namespace DomainLayer.MetaControl
{
    public interface IMetaAccessor
    {
        IObservable<AssetAccessResult<Estate[]>> GetEstates(bool isPortfolio, RequestDescription.ForceDirective forceDirective);
        IObservable<AssetAccessResult<TourDescription[]>> GetToursDescriptions(bool isPortfolio, string estateId, RequestDescription.ForceDirective forceDirective);
        IObservable<AssetAccessResult<TourData[]>> GetToursData(string tourIds, RequestDescription.ForceDirective forceDirective);
    }
}
