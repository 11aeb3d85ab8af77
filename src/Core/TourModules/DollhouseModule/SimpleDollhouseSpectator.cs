/*
 * Drives the dollhouse camera transform. Target is the camera position and Origin is the pivot it
 * orbits and looks at. MoveSmoothlyToTarget sets both from the bounding sphere, while pan, rotate
 * and zoom move the transform and then copy its position back into Target.
 */
using System;
using Core.TourBuilder.Spectators;
using Core.Utils;
using DG.Tweening;
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    public class SimpleDollhouseSpectator : IDollhouseSpectator
    {
        private readonly float _transactionDuration;

        private const float PanFactor = 0.01f;
        private const float RotFactor = 0.1f;
        private const float ZoomFactor = 0.4f;

        private const float ZoomNearLimit = 3f;

        private readonly Transform transform;
        private readonly Vector3 _sphereCenter;
        private readonly float _sphereRadius;
        private readonly float _fieldOfView;

        private const float HighLimit = 60f;
        private const float LowLimit = 20f;
        private const float DefaultDollhouseAngle = 45f;

        public Vector3 Origin { get; set; }
        public Vector3 Target { get; set; }

        /// <summary>
        /// The distance from the camera to the pivot; Zoom checks it against the near limit.
        /// </summary>
        public float ZoomValue => Vector3.Distance(Target, Origin);
        /// <summary>
        /// Looks from Target toward Origin.
        /// </summary>
        public Quaternion Rotation => Quaternion.LookRotation(Origin - Target);

        public SimpleDollhouseSpectator(Transform transform, Vector3 sphereCenter, float sphereRadius,
            float fieldOfView, float transactionDuration)
        {
            this.transform = transform;
            _sphereCenter = sphereCenter;
            _sphereRadius = sphereRadius;
            _fieldOfView = fieldOfView;
            _transactionDuration = transactionDuration;
        }

        public void Set(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
        }

        public void MoveSmoothlyToTarget()
        {
            Origin = _sphereCenter;
            Target = DollhouseCameraCalculator.GetDollhouseTargetPoint(transform.position, transform.forward,
                _fieldOfView, DefaultDollhouseAngle, _sphereCenter, _sphereRadius);

            transform.DOMove(Target, _transactionDuration);
            transform.DORotate(Rotation.eulerAngles, _transactionDuration);
        }

        /// <summary>
        /// The rotation starts in OnStart so both tweens run together; onCompleted follows the
        /// move, not the rotation.
        /// </summary>
        public void MoveSmoothlyToTarget(Action onCompleted)
        {
            Origin = _sphereCenter;
            Target = DollhouseCameraCalculator.GetDollhouseTargetPoint(transform.position, transform.forward,
                _fieldOfView, DefaultDollhouseAngle, _sphereCenter, _sphereRadius);

            transform.DOMove(Target, _transactionDuration)
                .OnStart(() => transform.DORotate(Rotation.eulerAngles, _transactionDuration))
                .OnComplete(onCompleted.Invoke);
        }

        public void MoveSmoothlyTo(Vector3 to)
        {
            transform.DOMove(to, _transactionDuration)
                .SetEase(Ease.InOutCubic);
        }

        public void MoveSmoothlyTo(Vector3 to, Action onCompleted)
        {
            transform.DOMove(to, _transactionDuration)
                .SetEase(Ease.InOutCubic)
                .OnComplete(onCompleted.Invoke);
        }

        public void Pan(Vector2 amount)
        {
            var directionForwardToGround = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
            var directionRight = transform.right;

            // Negated so content follows the drag; an amount of (100, 0) shifts the camera 1 unit
            // against its right axis. Moving Origin by the same offset keeps the orbit distance.
            var vector3 = (directionForwardToGround * amount.y + directionRight * amount.x) * -1f * PanFactor;
            transform.position += vector3;
            Origin += vector3;
            Target = transform.position;
        }

        public void RotateAroundOrigin(Vector2 amount)
        {
            // Horizontal input yaws around the vertical axis through Origin at 0.1 degree per
            // unit.
            transform.RotateAround(Origin, Vector3.up, amount.x * RotFactor);

            var accelr = amount.y * -1f;

            if (CanRotateVertically(transform.rotation.eulerAngles.x, accelr))
                transform.RotateAround(Origin, transform.right, amount.y * -1f * RotFactor);

            Target = transform.position;
        }

        /// <summary>
        /// Pitch strictly between 20 and 60 moves freely. Below 20, only a positive acclr is
        /// allowed, and above 60 only a negative one, so the camera can return to the range but not
        /// leave it. Exactly 20 or 60 matches no branch. Because eulerAngles.x runs from 0 to 360,
        /// an upward tilt reads near 360 and counts as above the limit.
        /// </summary>
        internal static bool CanRotateVertically(float value, float acclr)
        {
            return value > LowLimit && value < HighLimit ||
                   value < LowLimit && acclr > 0 ||
                   value > HighLimit && acclr < 0;
        }


        public void Zoom(float amount)
        {
            // Once the camera is within 3 units of the pivot, forward zoom is refused; the check
            // comes before the step, so one step can end closer than 3.
            if (ZoomValue <= ZoomNearLimit && amount > 0) return;
            // Moves along the camera's own forward axis; an amount of 5 moves it 2 units.
            transform.Translate(Vector3.forward * amount * ZoomFactor);
            Target = transform.position;
        }

        public void Attach(Transform tr) => tr.Attach(transform);

        public void Destroy()
        {
            UnityEngine.Object.Destroy(transform.gameObject);
        }
    }
}
