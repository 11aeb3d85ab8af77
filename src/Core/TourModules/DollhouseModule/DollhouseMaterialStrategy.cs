/*
 * Overlays a fading texture-projection material on each dollhouse mesh renderer. Provide builds
 * one material per renderer, named after it and in the same order. ProvideUv gives material i
 * texture i, so textures must follow renderer order. Tween01 appends the materials to the
 * renderers and fades them in. Tween10 waits, fades them out, then removes them. MultipleMaterial
 * holds one alpha for all the materials.
 */
using System.Linq;
using UnityEngine;
using System;

using Core.TourBuilder;
using Core.TourModules.DollhouseModule;

using DG.Tweening;

using UniRx;

namespace Core.TourModules.DollhouseModule
{
    public class DollhouseMaterialStrategy : IDollhouseMaterialStrategy, IMaterialStrategy
    {
        private string[] renderersNames;
        
        public void Provide(MeshRenderer[] renderers, MaterialController matController)
        {
            this.renderers = renderers;
            
            // Index i pairs renderer i with material i; the later attach, detach and ProvideUv
            // calls all rely on this.
            multipleMaterial = new MultipleMaterial(renderers.Select(renderer => renderer.name).ToArray());
        }

        /// <summary>
        /// Sets the texture of each material in order. If there are fewer textures than materials,
        /// the last materials keep no texture. IsTexturesProvided is set after the loop.
        /// </summary>
        public void ProvideUv(Texture2D[] textures)
        {
            for (var i = 0; i < textures.Length; i++)
            {
                multipleMaterial.ProvideUv(i, textures[i]);
            }

            IsTexturesProvided = true;
        }

        public string[] GetMaterialNames() => multipleMaterial.GetMaterialNames();

        public class MultipleMaterial
        {
            private readonly int prop_texture;
            private readonly int prop_alpha;

            public readonly Material[] materials;

            public float Alpha;

            public Material this[int i] => materials[i];
            
            public string[] GetMaterialNames()
            {
                return materials.Select(material => material.name).ToArray();
            }

            public MultipleMaterial(string[] materialNames)
            {
                prop_texture = Shader.PropertyToID("_MainTex");
                prop_alpha = Shader.PropertyToID("_Alpha");

                materials = new Material[materialNames.Length];
                var shader = Shader.Find("Velvovex/TextureProjector");
                for (var i = 0; i < materialNames.Length; i++)
                {
                    materials[i] = new Material(shader);
                    materials[i].name = materialNames[i];
                    // 3001 is one past Unity's Transparent queue, so these materials draw after
                    // default transparent geometry.
                    materials[i].renderQueue = 3001;
                }
            }

            public void ProvideUv(int index, Texture2D texture)
            {
                materials[index].SetTexture(prop_texture, texture);
            }

            /// <summary>
            /// Stores the value so Tween10 can tell whether anything is visible.
            /// </summary>
            public void SetAlpha(float value)
            {
                Alpha = value;
                foreach (var mat in materials)
                {
                    mat.SetFloat(prop_alpha, value);
                }
            }
        }

        public void Tween01()
        {
            AttachToRenderers(renderers);
            // Fades every material from 0 to 1 over 0.3 s.
            DOTween.To(multipleMaterial.SetAlpha, 0f, 1f, fractionUvTweenDuration).SetEase(Ease.InOutCubic)
                .SetTarget(this);
        }

        public IObservable<bool> ChangeFakes => changeFakes;

        public async void Tween10()
        {
            // Nothing to fade when alpha is already 0 or below.
            if (multipleMaterial.Alpha <= 0f) return;
            // Starts after 1.05 s, fades over 0.3 s, and only then removes the materials from the
            // renderers.
            DOTween.To(multipleMaterial.SetAlpha, 1f, 0f, fractionUvTweenDuration)
                .SetDelay(fractionUvTweenDelay)
                .SetEase(Ease.InOutCubic)
                .SetTarget(this).OnComplete(() =>
                {
                    DetachFromRenderers(renderers);
                });
        }

        /// <summary>
        /// Appends material i after renderer i's current shared materials, so the renderer draws it
        /// as an extra material.
        /// </summary>
        private void AttachToRenderers(MeshRenderer[] renderers)
        {
            for (var index = 0; index < renderers.Length; index++)
            {
                var currentMats = new System.Collections.Generic.List<Material>();
                renderers[index].GetSharedMaterials(currentMats);
                currentMats.Add(multipleMaterial[index]);
                renderers[index].sharedMaterials = currentMats.ToArray();
            }
        }

        private void DetachFromRenderers(MeshRenderer[] renderers)
        {
            for (var index = 0; index < renderers.Length; index++)
            {
                var currentMats = new System.Collections.Generic.List<Material>();
                renderers[index].GetSharedMaterials(currentMats);
                // List.Remove drops only the first matching entry.
                currentMats.Remove(multipleMaterial[index]);
                renderers[index].sharedMaterials = currentMats.ToArray();
            }
        }

        public MultipleMaterial multipleMaterial;
        public MeshRenderer[] renderers;
        const float fractionUvTweenDuration = 0.3f;
        const float fractionUvTweenDelay = 1.0500001f;

        public bool IsTexturesProvided { get; private set; } = false;

        public void Provide(MeshRenderer[] renderers)
        {
        }

        private ISubject<bool> changeFakes = new Subject<bool>();

        public void Dispose()
        {
            renderers = null;
            multipleMaterial = null;
        }
    }
}
