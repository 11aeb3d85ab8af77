/*
 * Coordinates one tour session: it holds modules by type, the point controller, spectator, asset
 * provider and display strategy, and wires Rx subjects between them. Run subscribes to Point,
 * setting the controller's current point, awaiting that point's textures, then applying the
 * cubemap, moving the spectator and tweening. Raw 3D positions pushed into RawPoint are mapped to
 * the nearest tour point and fed into Point, and Run seeds this chain with the current point's
 * position. PointController, Assets, DefaultStrategy, RegularSpectator and MaterialController are
 * dereferenced without null checks in Run or Dispose, so they must be set first.
 */
using Core.TourBuilder.Spectators;

namespace Core
{
    using UnityEngine;
    using UniRx;
    using System;
    using System.Collections.Generic;
    using Core.TourModules.DollhouseModule;
    using TourBuilder;


    public class TourObject : ITourObject, IMoveable, IDisposable
    {
        /// <summary>
        /// Keyed by the generic argument given to AddModule, so a module must be fetched with that
        /// same type, not a base or interface it also implements.
        /// </summary>
        readonly Dictionary<Type, object> modules;

        public Aabb Boundaries =
            new Aabb();
        
        private readonly List<Transform> attachables;
        private TourPointController pointCtrl;
        public TourPointController PointController {
            get {
                return pointCtrl;
            }
            set
            {
                pointCtrl = value;
            }
        } 

        /// <summary>
        /// Throws NullReferenceException while no controller is set.
        /// </summary>
        public TourPoint CurrentTourPoint => pointCtrl.CurrentPoint.Value;

        public ITourAssetsProvider Assets;

        public IRegularSpectator RegularSpectator { get; set; }
        public Transform AttachablesContainer {get; }

        public DefaultStrategy DefaultStrategy;
        
        
        public ISubject<Vector2> RotateSpectator { get; } = new Subject<Vector2>();
        public ISubject<float> Zoom { get; } = new Subject<float>();
        public ISubject<Vector3> RawPoint { get; } = new Subject<Vector3>();

        /// <summary>
        /// Private behind the read-only Point, so only this class emits points; outside input
        /// arrives through RawPoint.
        /// </summary>
        private ISubject<TourPoint> point = new Subject<TourPoint>();

        public MaterialController MaterialController { get; set; }

        public IObservable<TourPoint> Point => point;


        public TourObject(Transform emptyTransform)
        {
            AttachablesContainer = emptyTransform;
            attachables = new List<Transform>();
            modules = new Dictionary<Type, object>();
        }

        public T AddModule<T>(T instance)
        {
            // Dictionary.Add throws ArgumentException when a module of the same type is already
            // registered.
            modules.Add(typeof(T), instance);
            return instance;
        }

        public T GetModule<T>()
        {
            Type t = typeof(T);
            // A missing module yields default(T), null for reference types, which Run uses to
            // detect the dollhouse module.
            return modules.ContainsKey(t) ? (T)modules[typeof(T)] : default(T);
        }



        public IDisposable tourPointSubscription { get; private set; }

        private readonly CompositeDisposable inputSubscriptions = new CompositeDisposable();
        
        private bool hasDollhouse;
        
        private DollhouseModule dollmodule;
        
        public void Run()
        {
            // For each point, the controller updates at once, but the cubemap, move and tween
            // happen only after the texture load. When points arrive quickly, only the last one
            // chosen is applied, whichever load completes first.
            tourPointSubscription = Point
                .Subscribe(async tourPoint =>
                    {
                        //Оповещаем
                        PointController.CurrentPoint.Value = tourPoint;   
                        //Grab Catshit
                        var textures = await Assets.GetTexturesForPoint(tourPoint.Id);
                        // Checked after the await because each newer handler overwrites
                        // CurrentPoint at its start.
                        if (PointController.CurrentPoint.Value.Id != tourPoint.Id) return;
                        //Apply Catshit                    
                        DefaultStrategy.ApplyCubemap(textures, tourPoint.Position, tourPoint.Rotation);
                        //Wow Animation
                        RegularSpectator.MoveSmoothlyTo(tourPoint.Position);
                        DefaultStrategy.Tween01();
                        
                        // Runs after each applied point so earlier textures no longer referenced
                        // can be released.
                        Resources.UnloadUnusedAssets ();
                    }
                );

            Debug.Log("Raw Point:" + RawPoint);
            dollmodule=this.GetModule<DollhouseModule>();
            hasDollhouse = dollmodule!=null; 
            Debug.Log("hasDollhouse:"+hasDollhouse);
            // With a dollhouse module the second argument is the negation of IsInDollhouse, read
            // anew on each emission; without one it is true.
            IObservable<TourPoint> fromRawPoint =hasDollhouse? RawPoint.Select(v3 =>
            {
                return PointController.FindNearestPoint(v3,!dollmodule.IsInDollhouse);
            }):RawPoint.Select(v3 => PointController.FindNearestPoint(v3, true));
            
                 // Forwards each mapped point into the private subject, which triggers the Point
                 // handler above; kept in inputSubscriptions so Dispose ends it.
                 fromRawPoint.Subscribe(async tourPoint =>
                    {
                        point.OnNext(tourPoint);
                    }
                ).AddTo(inputSubscriptions);
                 Debug.Log("To 1st POINT:  "+PointController.CurrentPoint.Value.Position);
                 // Emitted only after both subscriptions exist, since Subject does not replay;
                 // this snaps the current position to its nearest point and starts the first load.
                 RawPoint.OnNext( PointController.CurrentPoint.Value.Position);
                
// Rotation input goes straight to the spectator without passing through Point.
RotateSpectator.Subscribe(RegularSpectator.Rotate).AddTo(inputSubscriptions);
        }

        public Aabb GetMeshBoundaries()
        {
            return Boundaries;
        }

        public void AttachToSpectator(Transform t)
        {
            // Parents t under the container and zeroes its local position and rotation, so it
            // takes the container's pose.
            Utils.CoreExtensions.Attach(t, AttachablesContainer);
            attachables.Add(t);
        }

        public void DetachFromSpectator(Transform t)
        {
            t.parent = null;
            // List.Remove returns false for a transform that was never attached, so detaching
            // twice is harmless.
            attachables.Remove(t);
        }

        public void ResetRightAxisLocalRotation()
        {
            // Zeroes only the Euler x angle, the pitch about the right axis, keeping yaw, roll and
            // position.
            var eulers = RegularSpectator.Rotation.eulerAngles;
            eulers.x = 0;
            RegularSpectator.Set(RegularSpectator.Position, Quaternion.Euler(eulers));
        }

        public void Dispose()
        {
            foreach (var attachs in attachables)
                attachs.parent = null;

            // Null-conditional because tourPointSubscription is only assigned by Run.
            tourPointSubscription?.Dispose();
            inputSubscriptions.Dispose();

            dollmodule?.Dispose();
            RegularSpectator.Destroy ();
            
            modules.Clear();
            MaterialController.Dispose();
            DefaultStrategy.Dispose();
            DefaultStrategy = null;
            pointCtrl = null;
            Assets = null;


            // Runs last, after the strategy and controller references are dropped, so assets held
            // only by them can be unloaded.
            Resources.UnloadUnusedAssets ();
        }
    }
}
