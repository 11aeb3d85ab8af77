/*
 * A spectator that owns one scene object and moves or turns it. Attach looks the object up through
 * HierarchyProvider on first use and shows it, and Detach hides it. Set and the tweened moves do
 * nothing until that first Attach. ToState picks a toRender overload by the runtime type of the
 * render state and ignores any other state. Rotate turns two-axis input into yaw and a clamped
 * pitch.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using CoreOfBastards.Modules.Base;
using CoreOfBastards.Modules.Interfaces;
using CoreOfBastards.RenderStates;
using CoreOfBastards.shitofshit.UnityUtils;
using DG.Tweening;

namespace CoreOfBastards.Modules
{
    public class RegularModule : ISpectator
    {
        private GameObject holder;
        
        public RegularModule()
        {
            IsAttached = false;
        }

        public bool IsAttached { get; private set; }
        
        public void ToState(RenderState state)
        {
            if(state is DollHouseDesktopRender)
            {
                toRender(state as DollHouseDesktopRender);
            }
            else if(state is BinocularDesktopRender)
            {
                toRender(state as BinocularDesktopRender);
            }
            else if (state is RegularDesktopRender)
            {
                toRender(state as RegularDesktopRender);
            }
        }

        private void toRender(DollHouseDesktopRender render)
        {

        }

        private void toRender(BinocularDesktopRender render)
        {

        }

        private void toRender(RegularDesktopRender render)
        {
        }

        /// <summary>
        /// The holder object is fetched only once and kept across Detach, which only hides it;
        /// Attach shows it again.
        /// </summary>
        public void Attach()
        {
            IsAttached = true;

            if (holder == null)
                holder = HierarchyProvider.GetModuleGameObject<RegularModule>();
            holder.SetActive(true);
        }

        public void Detach()
        {
            IsAttached = false;
            if(holder != null)
                holder.SetActive(false);
        }

        /// <summary>
        /// Reads holder when the property is read, so get it after Attach. The stream emits
        /// holder's transform each frame while the object is active and pauses after Detach.
        /// </summary>
        public IObservable<Transform> SpectatorTransform 
            => holder.UpdateAsObservable().Select(_ => holder.transform);

        public void Set(Vector3 position, Quaternion rotation)
        {
            if (holder == null) return;
            holder.transform.position = position;
            holder.transform.rotation = rotation;
        }

        /// <summary>
        /// Starts a 1.5 second DOTween move with cubic ease in and out and leaves rotation as it
        /// is.
        /// </summary>
        public void MoveSmoothlyTo(Vector3 to)
        {
            if (holder == null) return;
            holder.transform.DOMove(to, 1.5f).SetEase(Ease.InOutCubic);
        }

        /// <summary>
        /// Position and rotation tween in parallel with the same duration and ease, so both finish
        /// together.
        /// </summary>
        public void MoveSmoothlyTo(Vector3 v3To, Quaternion qTo)
        {
            if (holder == null) return;
            holder.transform.DOMove(v3To, 1.5f).SetEase(Ease.InOutCubic);
            holder.transform.DORotateQuaternion(qTo, 1.5f).SetEase(Ease.InOutCubic);
        }

        /// <summary>
        /// Pitch limits are Unity euler angles, which run from 0 to 360: 60 is the furthest
        /// look-down and 300 the furthest look-up. RotFactor scales raw input to degrees.
        /// </summary>
        private const float UpLimit = 300, DownLimit = 60, RotFactor = 0.1f;

        public void Rotate(Vector2 amount)
        {
            var euler = holder.transform.rotation.eulerAngles;
            // Horizontal input turns yaw the opposite way and vertical input adds pitch, so input
            // (10, 20) gives yaw -1 and pitch +2 degrees.
            euler.y += -amount.x * RotFactor;
            euler.x += amount.y * RotFactor;
            holder.transform.rotation = Quaternion.Euler(ClampRotation(euler));
        }

        private static Vector3 ClampRotation(Vector3 euler)
        {
            // Pitch in [0, 60] or [300, 360) passes unchanged. A value in between snaps to the
            // limit on its side of 180, so 65 becomes 60 and 290 becomes 300.
            if (euler.x >= UpLimit || euler.x <= DownLimit) return euler;
            euler.x = euler.x > 180 ? UpLimit : DownLimit;
            return euler;
        }
    }
}
