/*
 * Turns meshes into child objects of root, each with a MeshFilter and a MeshCollider. Meshes named
 * with _glass get no MeshRenderer. Meshes named with _fake go into Fakes instead of adding their
 * collider bounds to Aabb. A bounding cube from ModelWrapper is appended to Fakes last.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.TourBuilder.Hacks;
using Core.Utils;
using System.Linq;

namespace Core.TourBuilder
{
    public class TourMesh
    {
        public List<GameObject> Fakes;

        private readonly GameObject _root;

        public Aabb Aabb;

        public TourMesh(GameObject root)
        {
            _root = root;
        }

        public GameObject GetRoot()
        {
            return _root;
        }

        public void Build(Mesh[] meshes)
        {
            Fakes = new List<GameObject>();
            Aabb = new Aabb();

            var aabbs = new List<Bounds>(meshes.Length);
            foreach (var mesh in meshes)
            {
                var go = new GameObject(mesh.name);
                var mf = go.AddComponent<MeshFilter>();
                mf.mesh = mesh;
                var mc = go.AddComponent<MeshCollider>();
                go.transform.parent = _root.transform;

                if (!mesh.name.Contains("_glass"))
                {
                    go.AddComponent<MeshRenderer>();
                }

                if (mesh.name.Contains("_fake"))
                {
                    Fakes.Add(go);
                }
                else
                {
                    aabbs.Add(mc.bounds);
                }


            }

            Aabb.Recalculate(aabbs);

            // Runs after the loop so the new MeshRenderers exist. Because it reads renderers, the
            // cube covers fake meshes but not glass ones.
            var wrap = ModelWrapper.Wrap(GetRoot());
            Fakes.Add(wrap);
        }
    }
}
