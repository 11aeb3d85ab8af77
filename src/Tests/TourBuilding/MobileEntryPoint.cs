/*
 * Starts a tour on a mobile device from explicit arguments or a config object. Both BuildTour
 * overloads set the local path in the injected destination settings, then StartTour loads the tour
 * metadata array through the local asset accessor, wraps its first entry with the target
 * resolution, awaits the launcher and reports to the stored Android callback. Start caps the frame
 * rate and turns XR off.
 */
using System;
using DataAccessLayer;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.MetaControl.DataTypes;
using DomainLayer.SimpleAssetAccessor;
using DomainLayer.TourLauncher;
using Services;
using UniRx;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.XR;
using UnityEngine.Scripting;
using Zenject;
using Debug = UnityEngine.Debug;


namespace Tests.TourBuilding
{
    [RequireComponent(typeof(ITourLauncher))]
    public class MobileEntryPoint : MonoBehaviour
    {
        [Inject] private IDestinationConverterSettings destinationSettings;
        public DomainLayer.TourLauncher.TourLauncher laucher;
        [Inject] private DomainLayer.SimpleAssetAccessor.ISimpleAssetAccessor localAccess;

        public string androidCoreFolder;
             
                /// <summary>
                /// Set through SetAndroidCallback and invoked by StartTour without a null check, so
                /// it must be assigned before a build completes.
                /// </summary>
                private MobileCallbackListener.UnityActionEvent androidCallback;
        public void SetAndroidCallback(MobileCallbackListener.UnityActionEvent callback)
        {
            this.androidCallback = callback;
        }
        private async void Start()
        {
            //Hack на платформы с аппаратным ограничением частоты 60 герц
            Application.targetFrameRate = 44;
            XRSettings.enabled = false;
        }
        private void Update()
        {
        }

        public void BuildTour(string tourId, string targetResolution, string metaPath)
        {
            // Uses the app's persistent data folder as the local root; the config overload takes
            // the folder from the config instead.
            destinationSettings.LocalPath = Application.persistentDataPath;
            StartTour(tourId, targetResolution, metaPath);
        }
        
        public void BuildTour(TourConfigObject config)
        { 
            destinationSettings.LocalPath = config.sd_core_folder_uri;
            StartTour(config.tour_id, config.target_tex_resolution, config.meta_file_path);
        }

        void shitTour()
        {
            laucher.Dispose();
        }


        /// <summary>
        /// async void, so BuildTour returns before loading ends and a rethrown exception goes to
        /// the synchronization context, not to BuildTour's caller.
        /// </summary>
        private async void StartTour(string tourId, string targetResolution, string metaPath)
        { 
            try
            {
                Debug.Log(" tour id = "+ tourId + " resolution = "+ targetResolution + " metapath = "+metaPath);
               var datar = await localAccess.GetAsset<TourData[]>(metaPath, SimplePriority.Immediate); //LoadTour
            
                
                // Only the first tour in the metadata file is launched; an empty array throws
                // IndexOutOfRangeException here.
                var data = datar.Asset[0];
                Debug.Log("Tour loaded");
                var tour = new Tour() {data = data, TargetResolution = targetResolution};

                await laucher.Launch(tour);
               
            }
            catch (Exception e)
            {
                // Writes the exception and rethrows, so the callback below is reached only when
                // loading and launch succeed.
                Console.WriteLine(e);
                throw;
            }

            // Signals the Android side with a fixed message once the launch task completes.
            androidCallback.Invoke("unityTourBuilded");
        }

    }
}
