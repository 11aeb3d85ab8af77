/*
 * Builds a tour object from Tour data, adds a binocular module and, when material data exists, a
 * dollhouse module, runs it and publishes it through OnTourChanged. Launch first disposes any
 * previous tour, which publishes null. Subscribers therefore see null and then the new tour.
 * TourBuildSettings supplies the field of view and creates new GameObjects under the launcher's
 * transform.
 */
using System;
using Core;
using DomainLayer.MetaControl.DataTypes;
using DomainLayer.SimpleAssetAccessor;
using ModestTree;
using UnityEngine;
using UniRx;
using UnityEngine.XR;
using Zenject;
using DomainLayer.TourLauncher.Providers;
using UniRx.Async;
using BinocularModule = Core.TourModules.BinocularModule;
using DollhouseModule = Core.TourModules.DollhouseModule;
using TourBuilder = Core.TourBuilder;

namespace DomainLayer.TourLauncher
{
    public class TourLauncher : MonoBehaviour, Services.ITourLauncher
    {
        private Subject<ITourObject> tourChanged = new Subject<ITourObject>();
        [Inject] private ISimpleAssetAccessor accessor;

        private ITourObject tourObject;

        public IObservable<ITourObject> OnTourChanged => tourChanged;

        public Camera cameraForFov;

        public async UniTask<ITourObject> Launch(Tour tour)
        {
            // Dispose previous instance
            Dispose();

            // Create details and assets providers and setup builder environment
            var details = new SimpleTourDetailsProvider(tour);
            var assets = new GoodTourAssetsProvider(tour, accessor);
            // Module settings use a fixed field of view of 60, while the tour itself is built with
            // the camera's current field of view.
            var builderEnvironment = new TourBuildSettings((60)) {root = transform};

            // Build an interface
            tourObject = await TourBuilder.TourBuilder.Build(details, assets,
                new TourBuildSettings(cameraForFov.fieldOfView) {root = transform});

            BinocularModule.BinocularModule module = null;

            try
            {
                // Binocular assets are passed only when the tour data enables binocular; otherwise
                // the module gets null for them.
                module = new BinocularModule.BinocularModule(
                    tourObject, 
                    builderEnvironment, 
                    "binocularLeft", 
                    "binocularRight", 
                    tour.data.binocular ? assets : null);
                
                
                tourObject.AddModule(module);
                
                // A dollhouse is added only when mtl is present and not empty.
                if (tour.data.mtl != null && !tour.data.mtl.IsEmpty())
                {
                    var dollhouse = new DollhouseModule.DollhouseModule(
                        tourObject,
                        cameraForFov.fieldOfView,
                        tourObject.GetMeshBoundaries(),
                        assets,
                        builderEnvironment);

                    tourObject.AddModule(dollhouse);
                    dollhouse = null;
                }

                // Runs once the modules are added: the run looks the dollhouse module up only once.
                tourObject.Run();

                // Eye separation is the distance between the XR left-eye and right-eye local
                // positions.
                var sep = Vector3.Distance(
                    InputTracking.GetLocalPosition(XRNode.LeftEye),
                    InputTracking.GetLocalPosition(XRNode.RightEye));
                module.SetSeparation(sep);
                Debug.Log($"Launcher TourObj: {tourObject}");
                tourChanged.OnNext(tourObject);
                module = null;
            } 
            catch (Exception e)
            {
                // After a failure the tour object is still returned, but the change is not
                // published, so subscribers keep the null from Dispose.
                Debug.Log("Error :C");
                Debug.LogError(e);
            }
            
            return tourObject;
        }

        /// <summary>
        /// Modules are disposed before the tour object that holds them, and then null is published
        /// so listeners release their devices.
        /// </summary>
        public void Dispose()
        {
            tourObject?.GetModule<BinocularModule.BinocularModule>()?.Dispose();
            tourObject?.GetModule<DollhouseModule.DollhouseModule>()?.Dispose();

            tourObject?.Dispose();
            tourObject = null;
            tourChanged.OnNext(tourObject);
        }

        private void OnDrawGizmos()
        {
            if (tourObject == null) return;
        }

        /// <summary>
        /// CreateGameObject parents each new object under root, or at scene level if root is null.
        /// </summary>
        public class TourBuildSettings : ITourEnvironment
        {
            public TourBuildSettings(float fov)
            {
                FieldOfView = fov;
            }
            
            public float FieldOfView { get; }
            public Transform root;

            public GameObject CreateGameObject(string name)
            {
                var go = new GameObject(name);
                go.transform.parent = root;

                return go;
            }
        }
    }

}
