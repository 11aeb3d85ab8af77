/*
 * Sets up touch-style input for a tour. Install places tvCamera on the manipulator instance and
 * uses it for raycasts. Activation makes sure a StandaloneInputModule exists and is enabled. Map
 * forwards the manipulator's drag, shot and pinch streams into the tour object's rotation, point
 * and zoom inputs.
 */
using System;
using Core;
using DomainLayer.SimpleAssetAccessor;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace DomainLayer.TourLauncher
{
    public class MobileModeInstaller : ModeInstaller<ManipulatorTouchable>
    {
        StandaloneInputModule inputmodule;

        public Camera tvCamera;

        public override void Install()
        {
            // The manipulator instance is read only after base.Install has run.
            base.Install();
            instance.RayCamera = tvCamera;
			
			// Parenting with a zeroed local pose makes the camera follow the manipulator exactly.
			tvCamera.transform.SetParent(instance.transform, false);
			tvCamera.transform.localPosition = Vector3.zero;
			tvCamera.transform.localRotation = Quaternion.identity;
        }

        protected override void ActivateInputModule()
        {
            // An EventSystem is created if the scene has none. The input module is looked up once,
            // added if absent, and cached in inputmodule.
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
            if (inputmodule!=null)
                inputmodule.enabled = false;
        }

        protected override Camera GetEventCamera()
            => tvCamera;
        
        protected override void Map(ITourObject tourObject)
        {
            // Each subscription is added to the base's disposable, so all three go when that is
            // disposed.
            instance.DeltaDragLmb.Subscribe(delta => tourObject.RotateSpectator.OnNext(delta))
                .AddTo(disposable);
            instance.Shot.Subscribe(tourObject.RawPoint).AddTo(disposable);
            instance.PinchZoom.Subscribe(value => tourObject.Zoom.OnNext(value)).AddTo(disposable);
        }
    }
}
