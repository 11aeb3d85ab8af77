/*
 * Indexes tour points by Id, tracks the current point reactively and finds the point nearest a
 * position. The search can be limited to points listed in the current point's Passways.
 * CurrentPoint is never updated here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace Core.TourBuilder {
    public class TourPointController {

        public Dictionary<int, TourPoint> Points;
        public ReactiveProperty<TourPoint> CurrentPoint;

        public int PointsCount => Points.Count;

        public TourPointController(TourPoint[] points, int startPointId) {
            // Throws on duplicate Ids. The next line throws if startPointId is missing.
            Points = points.ToDictionary(point => point.Id);
            CurrentPoint = new ReactiveProperty<TourPoint>(Points[startPointId]);
        }

        public TourPoint FindNearestPoint(Vector3 position, bool checkPassways) {
            TourPoint current = CurrentPoint.Value;
            float currDist = SqrDistance(current.Position, position);
            Debug.Log(" checkPassways  = " + checkPassways.ToString());
            var subPoints = checkPassways == false
                ? Points
                : Points.Where(pair => current.Passways.Contains(pair.Value.Id));
            // Returns the closest candidate that is strictly nearer than the current point, so the
            // current point ties and is never picked. If none qualifies, First throws and the
            // catch returns current. For example, with current at squared distance 16, candidates
            // at 9 and 25 give the one at 9.
            try {
                var point = subPoints
                    .Select(pair => (point: pair.Value, sqrDist: SqrDistance(pair.Value.Position, position)))
                    .OrderBy(pair => pair.sqrDist)
                    .First(pair => pair.sqrDist < currDist).point;
                return point;
            }
            catch (Exception){
                return current;
            }
        }

        private static float SqrDistance(Vector3 a, Vector3 b) {
            float dx = a.x - b.x,
                  dy = a.y - b.y,
                  dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz;
        }
    }
}
