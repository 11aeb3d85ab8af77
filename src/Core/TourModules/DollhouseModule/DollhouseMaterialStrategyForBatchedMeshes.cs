/*
 * Overlays projected textures on the tour mesh for dollhouse view. Provide creates one transparent
 * projector material per distinct renderer name, and ProvideUv later supplies textures in
 * GetMaterialNames order. Tween01 appends each renderer's material and fades it in. Tween10 fades
 * it out, removes it, and then signals through ChangeFakes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.TourBuilder;
using Core.Utils;
using DG.Tweening;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Rendering;

namespace Core.TourModules.DollhouseModule
{
    public class DollhouseMaterialStrategyForBatchedMeshes : IDollhouseMaterialStrategy
    {
        /// <summary>
        /// Set once ProvideUv has run; the module checks it so that textures are downloaded only
        /// once.
        /// </summary>
        public bool IsTexturesProvided { get; private set; } = false;
        private string[] renderersNames;

        public class MultipleMaterial
        {
            /// <summary>
            /// Shader property ids are looked up once per instance and reused in every SetTexture
            /// and SetFloat call.
            /// </summary>
            private readonly int prop_texture;
            private readonly int prop_alpha;

            public readonly Material[] materials;

            public float Alpha;

            public Material GetMaterialForMeshByName(string meshName)
            {
                // First throws when no material has this name, so only renderers seen in Provide
                // can be attached or detached.
                var mat = materials.First(material => material.name.Equals(meshName));
                return mat;
            }

            public string[] GetMaterialNames()
            {
                return materials.Select(material => material.name).ToArray();
            }

            public MultipleMaterial(IEnumerable<string> materialNames)
            {
                this.prop_texture = Shader.PropertyToID("_MainTex");
                this.prop_alpha = Shader.PropertyToID("_Alpha");
                var shader = Shader.Find("Velvovex/TextureProjector");
                // A render queue of Transparent + 1 draws these materials after the regular
                // transparent queue.
                this.materials = materialNames.Select(name =>
                {
                    var material = new Material(shader)
                    {
                        name = name,
                        renderQueue = (int) RenderQueue.Transparent + 1
                    };
                    return material;
                }).ToArray();
            }

            /// <summary>
            /// Texture i goes to material i, so the array must follow GetMaterialNames order and
            /// hold at least one entry per material.
            /// </summary>
            public void ProvideUv(Texture2D[] texture)
            {
                for (var i = 0; i < materials.Length; i++)
                {
                    materials[i].SetTexture(prop_texture, texture[i]);
                }
            }

            public void SetAlpha(float value)
            {
                // Alpha keeps the last value so Tween10 can tell whether the overlay is visible.
                Alpha = value;
                foreach (var material in materials)
                {
                    material.SetFloat(prop_alpha, value);
                }
            }
        }

        public MultipleMaterial multipleMaterial;
        public MeshRenderer[] renderers;

        /// <summary>
        /// The fade-out waits 1.05 s and then runs for 0.3 s, so it ends 1.35 s after Tween10
        /// starts.
        /// </summary>
        private const float fractionUvTweenDuration = 0.3f;
        private const float fractionUvTweenDelay = 1.0500001f;

        /// <summary>
        /// Only true is ever pushed: 2.15 s after a fade-out starts, which is 0.8 s after that fade
        /// ends.
        /// </summary>
        private ISubject<bool> changeFakes = new Subject<bool>();

        public void Provide(MeshRenderer[] renderers, MaterialController matController)
        {
            this.renderers = renderers;
            // Renderers sharing a name share one material.
            var names = renderers.Select(renderer => renderer.name).Distinct();
            multipleMaterial = new MultipleMaterial(names);
        }

        public void ProvideUv(Texture2D[] textures)
        {
            multipleMaterial.ProvideUv(textures);
            IsTexturesProvided = true;
        }

        public string[] GetMaterialNames() => multipleMaterial.GetMaterialNames();

        public void Tween01()
        {
            AttachToRenderers(renderers);

            // SetTarget(this) ties the tween to this object, so Dispose can kill it.
            DOTween.To(multipleMaterial.SetAlpha, 0, 1, fractionUvTweenDuration)
                .SetEase(Ease.InOutCubic).SetTarget(this);
        }

        public IObservable<bool> ChangeFakes
        {
            get => changeFakes;
        }

        public async void Tween10()
        {
            // When alpha is already zero there is nothing to fade, so neither the detach nor the
            // fakes signal follows.
            if (multipleMaterial.Alpha <= 0) return;
            DOTween.To(multipleMaterial.SetAlpha, 1, 0, fractionUvTweenDuration)
                .SetDelay(fractionUvTweenDelay).SetEase(Ease.InOutCubic).SetTarget(this).OnComplete(() =>
                {
                    DetachFromRenderers(renderers);
                });
            // This wait runs alongside the tween, so the signal is sent even if the tween was
            // killed before its end.
            await UniTask.Delay(TimeSpan.FromSeconds(2.15f));
            changeFakes.OnNext(true);
        }

        private void AttachToRenderers(MeshRenderer[] renderers)
        {
            foreach (var renderer in renderers)
            {
                AddSharedMaterialForRenederer(renderer);
            }
        }

        private void DetachFromRenderers(MeshRenderer[] renderers)
        {
            foreach (var renderer in renderers)
            {
                RemoveSharedMaterialForRenederer(renderer);
            }
        }

        private void RemoveSharedMaterialForRenederer(MeshRenderer renderer)
        {
            var list = new List<Material>();
            renderer.GetSharedMaterials(list);
            // Remove drops only the first matching entry, so each attach must be matched by one
            // detach to leave the renderer's list as it was.
            list.Remove(multipleMaterial.GetMaterialForMeshByName(renderer.name));
            renderer.sharedMaterials = (list.ToArray());
        }

        private void AddSharedMaterialForRenederer(MeshRenderer renderer)
        {
            var list = new List<Material>();
            renderer.GetSharedMaterials(list);
            // Appends the material as an extra slot after the renderer's own materials.
            list.Add(multipleMaterial.GetMaterialForMeshByName(renderer.name));
            renderer.sharedMaterials = (list.ToArray());
        }

        public void Dispose()
        {
            // A pending fade would go on with the fields cleared below.
            DOTween.Kill(this);
            // The launcher and the tour both dispose the dollhouse; the second call finds nothing.
            if (multipleMaterial != null)
                foreach (var material in multipleMaterial.materials)
                    UnityEngine.Object.Destroy(material);
            renderers = null;
            multipleMaterial = null;
        }
    }
}
