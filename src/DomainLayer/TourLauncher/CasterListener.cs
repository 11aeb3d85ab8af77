/*
 * Holds a reticle and a point; subclasses override the empty LateUpdate.
 */
using UnityEngine;

namespace DomainLayer.TourLauncher
{
    public class CasterListener : MonoBehaviour
    {
        public Reticle Reticle;
        public Vector3 point;

        protected virtual void LateUpdate()
        {
        }
    }
}
