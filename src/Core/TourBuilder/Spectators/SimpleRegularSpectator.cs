/*
 * Drives a camera-like transform. It sets the pose directly, tweens it with DOTween over 1.5
 * seconds, or turns it from 2D input while limiting the pitch.
 */
using UnityEngine;
using DG.Tweening;
using Core.Utils;

namespace Core.TourBuilder.Spectators {

    public class SimpleRegularSpectator : IRegularSpectator, ISpectator
    {
        private const float UpLimit = 300f;
        private const float DownLimit = 60f;
        private const float RotFactor = 0.1f;
        
        private Transform transform;
        public Vector3 Position => transform.position;
        public Quaternion Rotation => transform.rotation;
        
        public SimpleRegularSpectator(Transform transform) {
            this.transform = transform;
        }
        
        public void Set(Vector3 position, Quaternion rotation) {
            transform.position = position;
            transform.rotation = rotation;
        }
        
        public void MoveSmoothlyTo(Vector3 to) {
            transform.DOMove(to, 1.5f).SetEase(Ease.OutQuad);
        }
        
        public void MoveSmoothlyTo(Vector3 v3To, Quaternion qTo) {
            transform.DOMove(v3To, 1.5f).SetEase(Ease.OutQuad);
            transform.DORotateQuaternion(qTo, 1.5f).SetEase(Ease.OutQuad);
        }

        /// <summary>
        /// Horizontal input yaws with an inverted sign and vertical input pitches, both scaled by
        /// RotFactor. For example, amount (50, 20) changes yaw by -5 degrees and pitch by 2.
        /// </summary>
        public void Rotate(Vector2 amount) {
            var euler = transform.rotation.eulerAngles;
            euler.y += -amount.x * RotFactor;
            euler.x += amount.y * RotFactor;
            transform.rotation = Quaternion.Euler(ClampRotation(euler));
        }

        public void Attach(Transform tr) {
            tr.Attach(transform);
        }

        public void Destroy() {
            Object.Destroy(transform.gameObject);
        }
        
        /// <summary>
        /// eulerAngles reports pitch in 0..360, so the allowed pitch is 0..60 or 300..360. Anything
        /// between snaps to the nearer limit: 100 becomes 60 and 250 becomes 300.
        /// </summary>
        private static Vector3 ClampRotation(Vector3 euler) {
            bool withinUp = euler.x >= UpLimit;
            bool withinDown = euler.x <= DownLimit;
            if (withinUp || withinDown)
                return euler;
            euler.x = euler.x > 180 ? UpLimit : DownLimit;
            return euler;
        }
    }
}
