/*
 * Manages two shared materials for a set of mesh renderers: one for ordinary renderers and a
 * culling-off copy for renderers that MaterialController flags as fake. Provide assigns the
 * materials and sets their fraction to 1. Cubemap and fraction changes then go to both materials
 * together. Dispose stops any fade before it destroys both materials.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

namespace Core.TourBuilder
{
    public class DefaultStrategy : IMaterialStrategy
    {
        private MeshRenderer[] renderers;
        public DefaultStrategyMaterial defaultMaterial;
        public DefaultStrategyMaterial defaultMaterialForFakes;
        /// <summary>
        /// Length of the Tween01 fade, in seconds; 1.5 by default.
        /// </summary>
        private readonly float _fractionTweenDuration;

        public DefaultStrategy(float fractionTweenDuration = 1.5f)
        {
            _fractionTweenDuration = fractionTweenDuration;
            this.defaultMaterial = new DefaultStrategyMaterial();
            this.defaultMaterialForFakes = new DefaultStrategyMaterial();
            // With culling off, the fake renderers show both faces of their triangles.
            this.defaultMaterialForFakes.SetCulling(CullMode.Off);
        }

        public void Provide(MeshRenderer[] rnd)
        {
            Provide(rnd, null);
        }

        public void Provide(MeshRenderer[] rnd, MaterialController matController)
        {
            this.renderers = rnd;
            foreach (var meshRenderer in renderers)
            {
                meshRenderer.sharedMaterial = MaterialController.IsFake(meshRenderer) ? defaultMaterialForFakes.Value : defaultMaterial.Value;
            }
            // Both materials start at the top of the Tween01 range, so they stay at 1 when no fade
            // runs.
            this.SetFraction(1);
        }

        public void ApplyCubemap(Texture2D[] texture, Vector3 position, Quaternion quaternion)
        {
            this.defaultMaterial.ApplyCubemap(texture, position, quaternion);
            this.defaultMaterialForFakes.ApplyCubemap(texture, position, quaternion);
        }

        public void Tween01()
        {
            // The fade is tagged with this instance so that DOTween.Kill(this) in Dispose can find
            // and stop it.
            DOTween.To(SetFraction, 0, 1, _fractionTweenDuration)
                .SetEase(Ease.InOutCubic)
                .SetTarget(this);
        }

        /// <summary>
        /// Both materials always get the same value, so ordinary and fake renderers fade in step.
        /// </summary>
        private void SetFraction(float value)
        {
            this.defaultMaterial.SetFraction(value);
            this.defaultMaterialForFakes.SetFraction(value);
        }

        public void Dispose()
        {
            // A running fade would go on setting the fraction of the materials dropped below.
            DOTween.Kill(this);
            this.renderers = null;

            Object.Destroy(this.defaultMaterial.Value);
            Object.Destroy(this.defaultMaterialForFakes.Value);
            this.defaultMaterial = null;
            this.defaultMaterialForFakes = null;
        }
    }
}
