/*
 * Connects a tour object to a VR manipulator: it binds the tour and rebuilds Google VR transition
 * markers for the current point and again whenever the tour's point stream emits. It also forwards
 * the manipulator's own Shot command into the tour's RawPoint. Each Map replaces the
 * CompositeDisposable, so the previous subscriptions are released.
 */
using Core;
using Core.TourBuilder;
using DomainLayer.TourLauncher.Vr;
using UniRx;
using UnityEngine;

namespace DomainLayer.TourLauncher.Mappers
{
    public class CardBoardMapper : IMapper<ITourObject, ManipulatorVR>
    {
        private CompositeDisposable disposable;
        private ManipulatorVR manipulator;

        public void Map(ITourObject t, ManipulatorVR r)
        {
            disposable?.Dispose();
            disposable = new CompositeDisposable();

            manipulator = r;
            // Binding comes first because CreateMarkers reads the manipulator's currentTour to
            // find the candidate points.
            r.BindTour(t);
            
            Debug.Log("CURRENT POINT "+t.CurrentTourPoint.Position);
            t.Point.Subscribe(point =>
            {
                (r as ManipulatorGoogleVR)?.CreateMarkers(point);
            }).AddTo(disposable);
            
            (r as ManipulatorGoogleVR)?.CreateMarkers(t.CurrentTourPoint);
            
            (r as ManipulatorGoogleVR)?.Shot.Subscribe(t.RawPoint).AddTo(disposable);
        }

        public void Dispose()
        {
            disposable?.Dispose();
            (manipulator as ManipulatorGoogleVR)?.Dispose();
        }
    }
}
