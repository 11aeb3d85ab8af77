/*
 * Turns mouse and keyboard input into reactive streams for the TV control mode. Each frame it
 * raycasts from RayCamera through the mouse, moving the reticle on a hit and keeping that hit; a
 * left press released without dragging fires Shot at the kept point, while left and right drags
 * emit per-frame deltas. Wheel and XButton are built in Awake, so they are null until Awake has
 * run.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DomainLayer.TourLauncher
{
    /// <summary>
    /// Heart of the TV Control device
    /// </summary>
    public class ManipulatorTV : MonoBehaviour
    {
        public Camera RayCamera { private get; set; }
        public Reticle Reticle;

        // Device events quality of life extensions
        public IObservable<Unit> XButton;
        public IObservable<float> Wheel;
        public ReactiveCommand<Vector3> Shot = new ReactiveCommand<Vector3>();
        public ReactiveCommand<Vector2> DeltaDragLmb = new ReactiveCommand<Vector2>();
        public ReactiveCommand<Vector2> DeltaDragRmb = new ReactiveCommand<Vector2>();
        private RaycastHit hit;

        private void Awake()
        {
            // Define observables
            Wheel = this.UpdateAsObservable().Select(_ => Input.mouseScrollDelta.y).Where(value => value != 0);
            XButton = this.UpdateAsObservable().Where(_ => Input.GetKeyDown(KeyCode.X));
        }

        private void Update()
        {
            HandleMouse();
        }

        private Vector3 lastPosLmb;
        private Vector3 lastPosRmb;
        private bool dragLmb;
        private bool dragRmb;

        private void HandleMouse()
        {
            // Reticle update
            if (RayCamera != null)
            {
                var ray = RayCamera.ScreenPointToRay(Input.mousePosition);
                // A miss leaves hit unchanged from the previous frame: only a hit is stored.
                RaycastHit newHit;
                if (Physics.Raycast(ray, out newHit))
                {
                    hit = newHit;
                    if (Reticle != null)
                        Reticle.Handle(ray, hit);
                }
                else
                {
                    if (Reticle != null)
                        Reticle.Disable();
                }
            }

            HandleLmb();
            HandleRmb();
        }

        private void HandleLmb()
        {
            if (Input.GetMouseButtonDown(0))
            {
                lastPosLmb = Input.mousePosition;
            }

            if (Input.GetMouseButton(0))
            {
                // Delta since the press or since the last emitted drag, so once dragging each
                // emission covers one frame's movement; the mouse z of 0 is dropped when passed as
                // a Vector2.
                var dragLmbVector = Input.mousePosition - lastPosLmb;
                // A drag starts once the pointer moves more than 0.1 pixel, a squared length over
                // 0.01; moving by (3, 4) emits (3, 4) straight away.
                if (!dragLmb && dragLmbVector.sqrMagnitude > 0.01f)
                {
                    dragLmb = true;
                }

                if (dragLmb)
                {
                    DeltaDragLmb.Execute(dragLmbVector);
                    lastPosLmb = Input.mousePosition;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                // A release without a drag counts as a click; if no hit was ever stored, hit.point
                // is the zero vector.
                if (!dragLmb)
                {
                    Shot.Execute(hit.point);
                }

                dragLmb = false;
            }
        }

        private void HandleRmb()
        {
            if (Input.GetMouseButtonDown(1))
            {
                lastPosRmb = Input.mousePosition;
            }

            if (Input.GetMouseButton(1))
            {
                var dragRmbVector = Input.mousePosition - lastPosRmb;
                if (!dragRmb && dragRmbVector.sqrMagnitude > 0.01f)
                {
                    dragRmb = true;
                }

                if (dragRmb)
                {
                    DeltaDragRmb.Execute(dragRmbVector);
                    lastPosRmb = Input.mousePosition;
                }
            }

            // The right button has no click, only the drag flag reset.
            if (Input.GetMouseButtonUp(1))
            {
                dragRmb = false;
            }
        }
    }
}
