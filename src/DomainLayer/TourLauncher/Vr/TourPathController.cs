/*
 * Keeps a growing pool of transition markers under one lazily created holder object and shows them
 * for a list of tour points. Pool slots are matched to points by index. Markers for points farther
 * than maxDistanche from this object stay hidden.
 */
using System.Collections.Generic;
using Core;
using Core.TourBuilder;
using UniRx;
using UnityEngine;

namespace DomainLayer.TourLauncher.Vr
{
    public class TourPathController : MonoBehaviour
    {
        public float maxDistanche = 12f;
        private List<TourTransitionPoint> transactionPoints = new List<TourTransitionPoint>();
        
        private Transform holder;
        private Transform PoolHolder
        {
            get
            {
                if(holder==null) holder = new GameObject().transform;
                return holder;
            }
        }
        
        public TourTransitionPoint transitionPrefab;

        public void DeactivatePoints()
        {
            transactionPoints.ForEach(trans =>
            {
                if(trans.isActiveAndEnabled) trans.ShowOff(.3f);
            });
        }

        public void AttachPoints(List<TourPoint> newPoints, ReactiveCommand<Vector3> shotDelegate)
        {
            DeactivatePoints();
            
            
            // Grows the pool only as needed: with 3 markers and 5 points, two are instantiated,
            // and extra markers are never destroyed.
            for (var i = transactionPoints.Count; i < newPoints.Count; i++)
            {
                var point = Instantiate(transitionPrefab);
                point.gameObject.transform.SetParent(PoolHolder);
                
                transactionPoints.Add(point);
            }

            // Distance is measured from this controller's position, so with the default of 12 a
            // point 15 units away gets no marker.
            for (var i = 0; i < newPoints.Count; i++) if (Vector3.Distance(transform.position,newPoints[i].Position)<maxDistanche)
            {
                transactionPoints[i].ShowUp(.4f);
                transactionPoints[i].AtatchPoint(newPoints[i],shotDelegate);
            }
        }
    }
}
