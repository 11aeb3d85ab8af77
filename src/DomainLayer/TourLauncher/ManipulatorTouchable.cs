/*
 * Turns touch input into the same kind of reactive streams as the mouse manipulator, plus
 * PinchZoom. While touches are down, HandleTouches averages their positions, sums their movement
 * into a drag delta and measures two-finger pinches, and lastTouchTimer counts how long the touch
 * lasts. Once no touch remains, a touch shorter than 0.825 s without dragging raycasts from the
 * last average position and fires Shot, at most once per 2.4 s.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace DomainLayer.TourLauncher
{
    /// <summary>
    /// Heart of the TV Control device
    /// </summary>
    public class ManipulatorTouchable : MonoBehaviour
    {
        public Camera RayCamera { private get; set; }

        // Device events quality of life extensions
        public IObservable<Unit> XButton;
        public IObservable<float> Wheel;
        public ReactiveCommand<Vector3> Shot = new ReactiveCommand<Vector3>();
        public ReactiveCommand<Vector2> DeltaDragLmb = new ReactiveCommand<Vector2>();
        public ReactiveCommand<Vector2> DeltaDragRmb = new ReactiveCommand<Vector2>();
        public ReactiveCommand<float>   PinchZoom    = new ReactiveCommand<float>();
        private          RaycastHit              hit;
        private const    float                   SHOT_DEBOUNCE_SECONDS = 2.4f;
        private          float                   shotDebounceTimer     = 0;
        private          int                     last_touches_count    = 0;
        private const    int                     MAX_TOUCHES           = 5;

        private Vector3[] lastPos     = new Vector3[MAX_TOUCHES];
        private Vector2   currentDrag;
        private Vector2   lastPosAverage = new Vector2();
        private bool      dragLmb;
        private bool      dragRmb;

        private float lastTouchTimer  = 0;
        private bool  hasDragged      = false;
        private float varianceInDistances = 10f;
        private float minPinchSpeed       = 5.0f;
        private Vector2 curDist;
        private Vector2 prevDist;
        private float touchDelta;
        private float speedTouch0;
        private float speedTouch1;

        private void Awake()
        {
            // Define observables
            XButton = this.UpdateAsObservable().Where(_ => Input.GetKeyDown(KeyCode.X));
        }

        public static bool IsDoubleTap()
        {
            if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Ended)
                return Input.GetTouch(0).tapCount == 2;

            return false;
        }

        private void Update()
        {
            // Runs every frame, so the timer goes below zero and a shot is allowed again once it
            // reaches 0.
            shotDebounceTimer -= Time.deltaTime;
            if (!hasTouch)
            {
                // Zeroing the timer after a drag keeps the release from counting as a tap, since
                // the window below excludes 0.
                if (hasDragged)
                {
                    hasDragged      = false;
                    lastTouchTimer  = 0;
                }

                if (lastTouchTimer < 0.825f && lastTouchTimer > 0)
                {
                    if (RayCamera != null)
                    {
                        var ray = RayCamera.ScreenPointToRay(lastPosAverage);
                        // A tap during the debounce is dropped: lastTouchTimer is reset below
                        // all the same, so it is not tried again later.
                        if (Physics.Raycast(ray, out hit) && shotDebounceTimer <= 0f)
                        {
                            shotDebounceTimer = SHOT_DEBOUNCE_SECONDS;
                            Shot.Execute(hit.point);
                        }
                    }
                }

                lastTouchTimer = 0;
            }
            else
                HandleTouch();
        }

        private bool hasTouch
        {
            get { return Input.touchCount != 0; }
        }

        private void HandleTouch()
        {
            HandleTouches();
        }

        private void HandleTouches()
        {
            // Capped at 5 so the loops below stay within lastPos, which has 5 slots.
            last_touches_count = Mathf.Min(Input.touches.Length, MAX_TOUCHES);
            lastTouchTimer     += Time.deltaTime;
            calcDrag();
            calcPosition();

            // Summed movement must exceed a squared length of 30.01, about 5.5 pixels: two fingers
            // each moving (3, 2) sum to (6, 4), squared length 52, which emits DeltaDragLmb with
            // (6, 4).
            if (currentDrag.sqrMagnitude > 30.01f)
            {
                hasDragged = true;
                if (!dragLmb)
                {
                    dragLmb = true;
                    if (dragLmb)
                    {
                        DeltaDragLmb.Execute(currentDrag);
                    }
                }
            }

            if (!dragLmb)
            {
                for (int i = 0; i < last_touches_count; i++)
                {
                    lastPos[i].x = Input.touches[i].position.x;
                    lastPos[i].y = Input.touches[i].position.y;
                }
            }

            // Cleared at the end of each call, so every frame over the threshold emits its own
            // delta.
            dragLmb = false;

            if (Input.touchCount > 1 && Input.GetTouch(0).phase == TouchPhase.Moved &&
                Input.GetTouch(1).phase == TouchPhase.Moved)
            {
                // prevDist rebuilds last frame's separation by subtracting each touch's
                // deltaPosition, so touchDelta is the change in finger distance: positive when
                // spreading, negative when pinching.
                curDist  = Input.GetTouch(0).position - Input.GetTouch(1).position;
                prevDist = (Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition) -
                           (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);

                touchDelta = curDist.magnitude - prevDist.magnitude;

                // Speeds are in pixels per second, and both must reach minPinchSpeed.
                speedTouch0 = Input.GetTouch(0).deltaPosition.magnitude / Input.GetTouch(0).deltaTime;
                speedTouch1 = Input.GetTouch(1).deltaPosition.magnitude / Input.GetTouch(1).deltaTime;

                // The first check passes when touchDelta is at most -9, the second when it is at
                // least -9. The emitted zoom is touchDelta times 0.035: a separation going from
                // 200 to 220 gives 0.7.
                if ((touchDelta + varianceInDistances <= 1) && speedTouch0 >= minPinchSpeed &&
                    speedTouch1 >= minPinchSpeed)
                {
                    PinchZoom.Execute(touchDelta * 0.035f);
                }

                if ((touchDelta + varianceInDistances >= 1) && speedTouch0 >= minPinchSpeed &&
                    speedTouch1 >= minPinchSpeed)
                {
                    PinchZoom.Execute(touchDelta * 0.035f);
                }
            }
        }

        private void calcDrag()
        {
            currentDrag.x = 0f;
            currentDrag.y = 0f;
            for (int i = 0; i < last_touches_count; i++)
                currentDrag += Input.touches[i].deltaPosition;
        }

        /// <summary>
        /// Called only while a touch exists, so last_touches_count is at least 1 and the division
        /// is defined; the average outlives the release and serves the tap raycast.
        /// </summary>
        private void calcPosition()
        {
            lastPosAverage.x = 0f;
            lastPosAverage.y = 0f;
            for (int i = 0; i < last_touches_count; i++)
                lastPosAverage += Input.touches[i].position;
            lastPosAverage.x /= last_touches_count;
            lastPosAverage.y /= last_touches_count;
        }
    }
}
