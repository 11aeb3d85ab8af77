/*
 * Wraps the built tour mesh and its fake objects. It collects the mesh renderers once at
 * construction and hands them to material strategies, shows or hides the whole mesh, toggles the
 * fakes, and destroys the mesh container on disposal.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Core.TourBuilder
{
    public class MaterialController : IDisposable
    {
        private GameObject meshContainer;
        private GameObject[] fakes;
        public MeshRenderer[] FakesRenderers;
        public MeshRenderer[] UsualRenderers;
        private readonly MeshRenderer[] renderers;

        public void SwitchMesh(bool on)
        {
            meshContainer.SetActive(on);
        }

        public MaterialController(GameObject meshContainer, GameObject[] fakes)
        {
            this.meshContainer = meshContainer;
            this.fakes = fakes;
            // GetComponentsInChildren without includeInactive skips inactive children, so only
            // renderers active at this moment are collected.
            this.renderers = meshContainer.GetComponentsInChildren<MeshRenderer>().ToArray();
            this.FakesRenderers =
                fakes.Select(fake => fake.GetComponent<MeshRenderer>()).ToArray();
            // Any renderer whose object name contains "_fake" is filtered out, judged by name
            // alone.
            this.UsualRenderers = renderers.Where(renderer => !IsFake(renderer)).ToArray();
        }

        public void AddStrategy(IMaterialStrategy strategy)
        {
            // Each strategy receives the full renderer list collected above, fakes included.
            strategy.Provide(renderers, this);
        }

        public static bool IsFake(MeshRenderer renderer) => renderer.name.Contains("_fake");

        public void EnableFakes()
        {
            foreach (var component in fakes) component.SetActive(true);
        }

        public void DisableFakes()
        {
            foreach (var component in fakes) component.SetActive(false);
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(meshContainer);
        }
    }
}
