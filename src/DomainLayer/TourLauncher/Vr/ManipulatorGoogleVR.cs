/*
 * Google VR manipulator that shows transition markers for the points reachable from a given tour
 * point, through the required TourPathController. When triggered, the markers raise the Shot
 * command with a point's position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.TourBuilder;
using UniRx;
using UnityEngine;

namespace DomainLayer.TourLauncher.Vr
{
    [RequireComponent(typeof(TourPathController))]
    public class ManipulatorGoogleVR : ManipulatorVR
    {
        private GvrPointerInputModule module;
        public CasterListener casterListener;
        /// <summary>
        /// This field hides the base Shot observable, so callers must hold a ManipulatorGoogleVR
        /// reference to reach it, as CardBoardMapper does.
        /// </summary>
        public ReactiveCommand<Vector3> Shot = new ReactiveCommand<Vector3>();
        private TourPathController pathController;

        private bool filterId(int[] list, int checkVal)
        {
            for (var i = 0; i < list.Length; i++) if (list[i] == checkVal) return true;
            return false;
        }
        
        private List<TourPoint> filterPoints(TourPoint[] arr, int[] passwayIndexes)
        {
            // Keeps only the points whose Id appears in the passway list, using a linear search
            // for each point.
            return arr.Where(point => filterId(passwayIndexes, point.Id)).ToList();
        }

        private IEnumerator createMarkers(TourPoint point)
        {
            pathController.DeactivatePoints();
            // The 1.5 second pause is longer than the 0.3 second marker fade-out, so reused
            // markers finish hiding before they are attached again.
            yield return new WaitForSeconds(1.5f);
            var points = (currentTour as TourObject)?.PointController.Points.Values.ToArray();
            pathController.AttachPoints(filterPoints(points, point.Passways), Shot);
        }

        public void Dispose()
        {
            pathController.DeactivatePoints();
        }

        public void CreateMarkers(TourPoint point)
        {
            StartCoroutine(createMarkers(point));
        }

        private void Awake()
        {
            pathController = GetComponent<TourPathController>();
        }
    }
}
