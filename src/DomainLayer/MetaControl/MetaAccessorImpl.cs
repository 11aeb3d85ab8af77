/*
 * Builds API request paths for estate lists, tour descriptions of one estate, and tour metadata. A
 * flag chooses between the portfolio and user actions. Each path is fetched as a typed array
 * through the direct asset accessor at priority 0. Every path starts with api-novus/ and the fixed
 * client query string, and estate or tour ids are appended as extra query parameters.
 */
using System;

using DataAccessLayer;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.MetaControl.DataTypes;
using Zenject;

namespace DomainLayer.MetaControl {
    public class MetaAccessorImpl : IMetaAccessor {
        [Inject] private IDirectAssetAccessor access;

        private const string getPortfolioEstates = "portfolio.getEstates";
        private const string getUserEstates = "estates.getList";

        private const string getPortfolioToursOfEstate = "portfolio.getTours";
        private const string getUserToursOfEstate = "tours.getList";
        private const string getToursData = "tours.getMeta";

        private const string defaultQueryString = "?client=desktopplayer&client_version=3.0&v=2.0";
        

        public IObservable<AssetAccessResult<Estate[]>> GetEstates(bool isPortfolio, RequestDescription.ForceDirective forceDirective) {
            // Make url query
            var action = isPortfolio ? getPortfolioEstates : getUserEstates;
            // Example: isPortfolio true gives
            // "api-novus/portfolio.getEstates?client=desktopplayer&client_version=3.0&v=2.0".
            var destination = $"api-novus/{action}{defaultQueryString}";
            
            // Create request description
            var request = new RequestDescription {Destination = destination, Force = forceDirective};

            // Asset request 
            return access.GetAsset<Estate[]>(request, 0);
        }

        public IObservable<AssetAccessResult<TourDescription[]>> GetToursDescriptions(bool isPortfolio, string estateId, RequestDescription.ForceDirective forceDirective) {
            var action = isPortfolio ? getPortfolioToursOfEstate : getUserToursOfEstate;
            // estateId is inserted as given, without escaping, after the fixed query string.
            var destination = $"api-novus/{action}{defaultQueryString}&estate_id={estateId}";

            var request = new RequestDescription {Destination = destination, Force = forceDirective};
            
            return access.GetAsset<TourDescription[]>(request, 0);
        }

        /// <summary>
        /// tourIds is a single string sent as the id parameter; any joining of several ids is left
        /// to the caller.
        /// </summary>
        public IObservable<AssetAccessResult<TourData[]>> GetToursData(string tourIds, RequestDescription.ForceDirective forceDirective) {
            var action = getToursData;
            var destination = $"api-novus/{action}{defaultQueryString}&id={tourIds}";

            var request = new RequestDescription {Destination = destination, Force = forceDirective};

            return access.GetAsset<TourData[]>(request, 0);
        }
    }
}
