/*
 * Decodes image bytes into a Texture2D. A 1x1 RGBA32 texture without mip maps is created, and
 * LoadImage resizes it to the image. On success, the texture is set to clamp with bilinear
 * filtering. On failure, it is destroyed and null is returned with code Failed.
 */
using System;
using DataAccessLayer;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

namespace DomainLayer.DirectAssetAccessor.Extractors
{
    public static class Texture2DExtractor
    {
        private const int defaultWidth = 1;
        private const int defaultHeight = 1;
        private const bool defaultMipMaps = false;
        private const TextureFormat format = TextureFormat.RGBA32;

        public static bool IsRelatedTo(Type type)
        {
            return type == typeof(Texture2D);
        }

        public static Texture2D Extract(byte[] raw, out int code, ref string message)
        {
            var texture = new Texture2D(defaultWidth, defaultHeight, format, defaultMipMaps);

            // Passing true marks the texture non-readable after upload, so its pixels cannot be
            // read back on the CPU side.
            var isConverted = texture.LoadImage(raw, true);
            if (isConverted)
            {
                texture.anisoLevel = 1;
                texture.wrapMode  = TextureWrapMode.Clamp;
                texture.filterMode  = FilterMode.Bilinear;

                code = Code.Success;
                return texture;
            }
            else
            {
                message = "Что-то пошло не так и texture.LoadImage() вернул false";
                code = Code.Failed;
                // The unused texture is destroyed so that no orphan texture object stays alive.
                UnityEngine.Object.Destroy(texture);
                return null;
            }

        }

    }
}
