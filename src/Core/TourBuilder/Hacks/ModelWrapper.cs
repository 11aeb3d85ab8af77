/*
 * Adds a cube without a collider that spans the combined bounds of every MeshRenderer under root.
 */
using UnityEngine;
using System.Linq;
using Core.Utils;

namespace Core.TourBuilder.Hacks
{
    public static class ModelWrapper
    {
        public static GameObject Wrap(GameObject root)
        {
            var bounds = root
                    .GetComponentsInChildren<MeshRenderer>()
                    .Select(r => r.bounds)
                    .ToList();
            
            var aabb = new Aabb();
            aabb.Recalculate(bounds);

            var wrap = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Component.Destroy(wrap.GetComponent<Collider>());

            wrap.name = "Wrap (_fake)";
            wrap.transform.position = aabb.Bounds.center;
            // A unit cube scaled by the bounds size matches the box. Position and scale are set in
            // world space before parenting, and assigning transform.parent keeps that world
            // placement.
            wrap.transform.localScale = aabb.Bounds.size;
            wrap.transform.parent = root.transform;
            return wrap;
        }
    }
}
