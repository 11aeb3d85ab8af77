/*
 * TV mode: the mouse manipulator drives a tour through tvCamera, which becomes both the ray camera
 * and the canvas event camera, while UI input goes through a StandaloneInputModule.
 */
using Core;
using Core.TourModules.DollhouseModule;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DomainLayer.TourLauncher
{
    public partial class TvModeInstaller : ModeInstaller<ManipulatorTV>
    {
        private StandaloneInputModule inputmodule;

        public Reticle reticle;

        public Camera tvCamera;

        public override void Install()
        {
            // Runs first because it creates the instance the camera is parented to; parenting
            // without keeping world position and then zeroing local position and rotation puts the
            // camera exactly on the instance, so it moves with it.
            base.Install();
            instance.RayCamera = tvCamera;
            tvCamera.transform.SetParent(instance.transform, false);
            tvCamera.transform.localPosition = Vector3.zero;
            tvCamera.transform.localRotation = Quaternion.identity;
            instance.Reticle = reticle;
        }

        protected override void ActivateInputModule()
        {
            // With no EventSystem in the scene one is created; the module comes from the cache,
            // then from that object, and is added only if still missing.
            var current = EventSystem.current;
            if (current == null)
                current = new GameObject("<tmp> EventSystem").AddComponent<EventSystem>();
            if (inputmodule == null)
                inputmodule = current.gameObject.GetComponent<StandaloneInputModule>();
            if (inputmodule == null)
                inputmodule = current.gameObject.AddComponent<StandaloneInputModule>();
            inputmodule.enabled = true;
        }

        protected override void DeactivateInputModule()
        {
            if (inputmodule != null)
                inputmodule.enabled = false;
        }

        protected override Camera GetEventCamera()
        {
            return tvCamera;
        }

        protected override void Map(ITourObject tourObject)
        {
            // Subscriptions go into disposable so that releasing the installer detaches drag, click,
            // wheel and pan from the tour.
            instance.DeltaDragLmb.Subscribe(delta => tourObject.RotateSpectator.OnNext(delta))
                .AddTo(disposable);
            // Shot points go straight to the tour's RawPoint.
            instance.Shot.Subscribe(tourObject.RawPoint).AddTo(disposable);
            // Wheel exists only after the manipulator's Awake, which has run by the time Install
            // has activated the instance.
            instance.Wheel.Subscribe(value => tourObject.Zoom.OnNext(value)).AddTo(disposable);
            // A right-button drag pans the dollhouse; a tour without an mtl has no dollhouse to pan.
            var dollhouse = tourObject.GetModule<DollhouseModule>();
            if (dollhouse != null)
                instance.DeltaDragRmb.Subscribe(delta => dollhouse.Pan.OnNext(delta)).AddTo(disposable);
        }
    }
}
