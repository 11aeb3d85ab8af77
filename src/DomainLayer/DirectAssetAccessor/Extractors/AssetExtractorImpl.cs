/*
 * Converts downloaded bytes into an object of the requested type T and reports the outcome through
 * a status code and, on failure, a message. Byte arrays and UTF-8 strings are handled here.
 * Textures and the JSON metadata types go to their static extractors. Any other type gets
 * ExtractionIsNotImplemented and a default value.
 */
using System;
using System.Text;
using DataAccessLayer;
using UnityEngine;

namespace DomainLayer.DirectAssetAccessor.Extractors
{
    public class AssetExtractorImpl : IAssetExtractor
    {
        public T Extract<T>(byte[] raw, out int code, ref string message)
        {
            // Null or empty input is rejected before any type check, and the message is left
            // untouched.
            if (raw == null || raw.Length == 0)
            {
                code = Code.InputForExtractionIsNullOrEmpty;
                return default;
            }

            Type type = typeof(T);

            try
            {
                if (type == typeof(byte[]))
                {
                    code = Code.Success;
                    // Returns the same array reference, not a copy.
                    return (T)(object)raw;
                }
                if(type == typeof(string))
                {
                    code = Code.Success;
                    return (T)(object)Encoding.UTF8.GetString(raw);   
                }
            } 
            catch (Exception e) 
            {
                message = $"AssetExtractorImpl : Exception caught while extracting {type}. {e.Message}, {e.StackTrace}";
                Debug.Log(message);
                    
                code = Code.ExtractionFailed;
                return default;
            }

            // This call sits outside the try block, so exceptions thrown by these extractors reach
            // the caller.
            if (Texture2DExtractor.IsRelatedTo(type))
                return (T)(object)Texture2DExtractor.Extract(raw, out code, ref message);

            if (MetaExtractor.IsRelatedTo(type))
                return MetaExtractor.Extract<T>(raw, out code, ref message);


            message = $"AssetExtractorImpl : {type} extraction is not implemented. Null returned";
            code = Code.ExtractionIsNotImplemented;
            Debug.LogWarning(message);
            return default;
            
        }

        public T Extract<T>(byte[] raw)
        {
            string message = null;
            // Discards the status code and message, so a failure shows up only as default(T).
            return Extract<T>(raw, out _, ref message);
        }
    }
}
