/*
 * Routes VR manipulator input into a tour object: shots go to RawPoint and horizontal drags rotate
 * the spectator, and each Map replaces the previous subscriptions.
 */
using System;
using Core;
using DomainLayer.TourLauncher.Vr;
using UniRx;
using UnityEngine;

namespace DomainLayer.TourLauncher.Mappers
{
    public class VrMapper : IMapper<ITourObject, ManipulatorVR>
    {
        private CompositeDisposable disposable;
        public void Map(ITourObject t, ManipulatorVR r)
        {
            disposable?.Dispose();
            disposable = new CompositeDisposable();
            
            r.Shot.Subscribe(t.RawPoint).AddTo(disposable);
            // Only the x component is kept: a drag with x = 0.2 becomes (-2, 0).
            r.Drag.Select(vec => vec.x*Vector2.left*10f).Subscribe(t.RotateSpectator).AddTo(disposable);
        }

        public void Dispose()
        {
            disposable?.Dispose();
        }
    }
}
