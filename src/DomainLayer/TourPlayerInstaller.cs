/*
 * Registers the domain services with the Zenject container, each with AsSingle so that one shared
 * instance serves every request for its contract. The bindings cover destination conversion,
 * request handling and loading, cache writing, checking and cleaning, asset extraction and access,
 * and metadata control with validation. Zenject fills each instance's constructor or [Inject]
 * members from these bindings, so a class added here needs its dependencies bound too, or
 * resolution throws.
 */
using System.Collections.Generic;
using DataAccessLayer;
using DataAccessLayer.AttainabilityChecker;
using DataAccessLayer.Caching;
using DataAccessLayer.Caching.CacheCleaner;
using DataAccessLayer.Caching.CacheWriter;
using DataAccessLayer.DataReader;
using DefaultNamespace;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.DirectAssetAccessor.Extractors;
using DomainLayer.MetaControl;
using DomainLayer.MetaControl.DataValidation;
using DomainLayer.SimpleAssetAccessor;
using Priority_Queue;
using Zenject;

namespace DomainLayer
{
    /// <summary>
    /// The composition root: binds every contract that an [Inject] member names to its implementation.
    /// </summary>
    public class TourPlayerInstaller : Installer<TourPlayerInstaller>
    {
        public override void InstallBindings()
        {
            // One converter serves both as converter and as the settings the host points at its folders.
            Container.Bind(typeof(IDestinationConverter), typeof(IDestinationConverterSettings))
                .To<DestinationConverterImpl>().AsSingle();

            // Requests pass the cache proxy first; it hands them on to the queue it knows as "Actual".
            Container.Bind<IAccessRequestHandler>().To<CacheProxy>().AsSingle();
            // WithId makes this a separate binding of the same contract: a plain request for
            // IAccessRequestHandler still gets the CacheProxy, and only a request marked with the
            // id "Actual" gets the RequestQueue.
            Container.Bind<IAccessRequestHandler>().WithId("Actual").To<RequestQueue>().AsSingle();
            Container.Bind<SimplePriorityQueue<RequestDescription, int>>().AsSingle();
            Container.Bind<IWorkManager<RequestDescription, RequestResult>>().To<LoadingManager>().AsSingle();

            Container.Bind<ICacher>().To<CacheQueue>().AsSingle();
            Container.Bind<Queue<RequestResult>>().AsSingle();
            Container.Bind<IWorkManager<RequestResult, string>>().To<CacheWritingManager>().AsSingle();
            Container.Bind<ICacheChecker>().To<CacheCheckerImpl>().AsSingle();
            Container.Bind<ICacheCleaner>().To<CacheCleanerImpl>().AsSingle();

            Container.Bind<IAssetExtractor>().To<AssetExtractorImpl>().AsSingle();
            Container.Bind<IDirectAssetAccessor>().To<DirectAssetAccessorImpl>().AsSingle();
            Container.Bind<ISimpleAssetAccessor>().To<SimpleAssetAccessorImpl>().AsSingle();

            Container.Bind<IMetaAccessor>().To<MetaAccessorImpl>().AsSingle();
            Container.Bind<ITourDataContainer>().To<TourDataContainerImpl>().AsSingle();
            Container.Bind<IDataValidator>().To<DataValidator>().AsSingle();
            Container.Bind<INestedPathsExtractor>().To<NestedPathsExtractor>().AsSingle();
            Container.Bind<MTLParser>().AsSingle();
            Container.Bind<ValidationController>().AsSingle();
            // Both contracts resolve to the one MetaController instance, so the controller and the
            // content-changing notificator are the same object.
            Container.Bind(typeof(MetaController), typeof(IContentChangingNotificator)).To<MetaController>().AsSingle();
            // NonLazy has Zenject build the refresher, and whatever it depends on, when the
            // container is set up rather than on first request.
            Container.Bind<ContentRefresher>().AsSingle().NonLazy();
        }
    }
}
