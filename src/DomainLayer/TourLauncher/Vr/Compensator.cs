/*
 * Cancels head translation: positional tracking is turned off, and each frame this object moves
 * opposite to the tracked head position.
 */
using UnityEngine;
using UnityEngine.XR;

namespace DomainLayer.TourLauncher.Vr
{
    public class Compensator : MonoBehaviour
    {
        void Awake()
        {
            InputTracking.disablePositionalTracking = true;
        }

        void Update()
        {
            transform.localPosition = -InputTracking.GetLocalPosition(XRNode.Head);
        }
    }
}
