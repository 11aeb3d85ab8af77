/*
 * Keeps one axis-aligned box that encloses a set of input boxes and reports a sphere around it;
 * either Recalculate overload replaces the box outright, and the sphere getters read whatever the
 * last call left.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core.TourBuilder
{
    public class Aabb
    {
        private Bounds _bounds;
        public Bounds Bounds => _bounds;

        public void Recalculate(Bounds[] bounds)
        {
            Vector3 sum = bounds.Aggregate(Vector3.zero, (current, bound) => current + bound.center);
            var centralPoint = sum / bounds.Length;

            // The seed box is a point at the mean centre, which lies inside the union of the
            // inputs, so the result is exactly that union.
            _bounds = new Bounds(centralPoint, Vector3.zero);

            foreach (var bound in bounds)
            {
                _bounds.Encapsulate(bound);
            }
        }

        /// <summary>
        /// Same steps as the array overload, reading Count instead of Length.
        /// </summary>
        public void Recalculate(List<Bounds> bounds)
        {
            Vector3 sum = bounds.Aggregate(Vector3.zero, (current, bound) => current + bound.center);

            var centralPoint = sum / bounds.Count;

            _bounds = new Bounds(centralPoint, Vector3.zero);

            foreach (var bound in bounds)
            {
                _bounds.Encapsulate(bound);
            }
        }

        public float GetRadiusOfCircumscribedSphere()
        {
            // The radius is half the box diagonal, so the sphere passes through all eight corners;
            // a box centred at the origin with extents (1, 2, 2) gives a radius of 3.
            return Vector3.Distance(_bounds.center, _bounds.max);
        }

        public Vector3 GetCenterOfCircumscribedSphere()
        {
            return _bounds.center;
        }
    }
}
