/*
 * Base for VR input components: it holds the tour bound through BindTour and exposes the shot and
 * drag streams that mappers subscribe to.
 */
using System;
using Core;
using Core.TourBuilder;
using UnityEngine;

namespace DomainLayer.TourLauncher.Vr
{
    public abstract class ManipulatorVR : MonoBehaviour
    {
        public ITourObject currentTour { get; private set; }

        public void BindTour(ITourObject tourObject)
        {
            currentTour = tourObject;
        }

        public IObservable<Vector3> Shot;
        public IObservable<Vector2> Drag;
        
        public IObserver<TourPoint> onTourPoint;
    }
}
