/*
 * SteamVR manipulator that declares its own caster listener, Shot and Drag fields, which hide the
 * base class fields of the same names.
 */
using System;
using UnityEngine;

namespace DomainLayer.TourLauncher.Vr
{
    public class ManipulatorSteamVR : ManipulatorVR
    {
        public CasterListener casterListener;

        public IObservable<Vector3> Shot;
        public IObservable<Vector2> Drag;
        
        private void Awake()
        {

        }
    }
}
