/*
 * Wraps one material made from the CubemapProjector shader and feeds it two slots of cubemap
 * state, A and B, each holding six face textures, a rotation matrix and a position. ApplyCubemap
 * moves slot B's values into slot A, stores the new ones in B, resets Fraction to 0 and uploads
 * both slots. After each call, A holds the values from the previous call and B holds the latest
 * ones, starting from null textures, identity and zero. SetFraction can then move Fraction away
 * from 0.
 */
using System;
using System.Linq;
using Core.Utils;
using UnityEngine;
using UnityEngine.Rendering;

namespace Core.TourBuilder {
    public class DefaultStrategyMaterial {
        /// <summary>
        /// Property IDs are cached once per slot. The name is used as a suffix, so slot "A"
        /// resolves txA0 through txA5, mxA and posA.
        /// </summary>
        private struct DefaultStrategyShaderState {
            public readonly int[] prop_textureArray;
            public readonly int prop_matrix;
            public readonly int prop_position;

            public Texture2D[] textureArray;
            public Matrix4x4 matrix;
            public Vector3 position;

            public DefaultStrategyShaderState(string name) {
                prop_textureArray = Enumerable.Range(0, 6).Select(i => Shader.PropertyToID($"tx{name}{i}")).ToArray();
                prop_matrix = Shader.PropertyToID($"mx{name}");
                prop_position = Shader.PropertyToID($"pos{name}");
                textureArray = new Texture2D[6];
                matrix = Matrix4x4.identity;
                position = Vector3.zero;
            }
        }
        
        private Material m;
        public Material Value => m;
        
        private readonly int prop_fraction;

        private DefaultStrategyShaderState stA;
        private DefaultStrategyShaderState stB;

        public DefaultStrategyMaterial() {
            m = new Material(Shader.Find("Velvovex/CubemapProjector"));
            prop_fraction = Shader.PropertyToID("Fraction");

            stA = new DefaultStrategyShaderState("A");
            stB = new DefaultStrategyShaderState("B");
        }

        public void SetCulling(CullMode mode) {
            m.SetInt("_Cull", (int) mode);
        }

        public void SetFraction(float value) {
            m.SetFloat(prop_fraction, value);
        }

        /// <summary>
        /// texture must have at least six entries, or the upload loop throws. The caller's array is
        /// kept by reference, so later changes to it reach the material on the next call.
        /// </summary>
        public void ApplyCubemap(Texture2D[] texture, Vector3 position, Quaternion quaternion) {
            for (int i = 0; i < 6; ++i) {
                stA.textureArray = stB.textureArray;
            }
            stB.textureArray = texture;
            stA.matrix = stB.matrix;
            stB.matrix = quaternion.normalized.QuaternionToMatrix();
            stA.position = stB.position;
            stB.position = position;

            m.SetFloat(prop_fraction, 0f);
            for (int i = 0; i < 6; ++i) {
                m.SetTexture(stA.prop_textureArray[i], stA.textureArray[i]);
                m.SetTexture(stB.prop_textureArray[i], stB.textureArray[i]);
            }
            m.SetMatrix(stA.prop_matrix, stA.matrix);
            m.SetMatrix(stB.prop_matrix, stB.matrix);
            m.SetVector(stA.prop_position, stA.position);
            m.SetVector(stB.prop_position, stB.position);
        }
    }
}
