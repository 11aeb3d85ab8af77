/*
 * One tour viewpoint: its pose, its id and, in Passways, the ids of points reachable from it.
 */
using UnityEngine;

namespace Core.TourBuilder
{
    public struct TourPoint {
        public readonly Quaternion Rotation;
        public readonly Vector3 Position;
        public readonly int Id;
        public readonly int[] Passways;
        /// <summary>
        /// This is the only mutable field. As a struct, changing it on a copy leaves the stored
        /// point unchanged.
        /// </summary>
        public int TexturesRevision;

        public TourPoint(Quaternion rot, Vector3 pos, int id, int[] passways, int texturesRevision) {
            Rotation = rot;
            Position = pos;
            Id = id;
            Passways = passways;
            TexturesRevision = texturesRevision;
        }

        public override string ToString() {
            return $"TourPoint{{ Id = {Id}, Position = {Position}, Rotation = {Rotation} }}";
        }
    }
}
