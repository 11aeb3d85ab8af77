/*
 * Deserializes JSON bodies into estate, tour description and tour data arrays, ignoring null
 * values. When the body does not fit T, it is parsed again as an array of error entries, whose
 * codes and messages become the message under ErrorResponse. If that parse also fails, the
 * parser's exception text is reported under ExtractionFailed.
 */
using System;
using System.Linq;
using System.Text;

using DataAccessLayer;
using DomainLayer.MetaControl.DataTypes;
using Newtonsoft.Json;

namespace DomainLayer.DirectAssetAccessor.Extractors {
    public static class MetaExtractor {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
            NullValueHandling = NullValueHandling.Ignore
        };

        public static bool IsRelatedTo(Type type) {
            if (type == typeof(Estate[])) return true;
            if (type == typeof(TourDescription[])) return true;
            if (type == typeof(TourData[])) return true;

            return false;
        }

        public static T Extract<T>(byte[] raw, out int code, ref string message) {
            var str = Encoding.UTF8.GetString(raw);
            // Only the exact text "[]" counts as EmptyResponse, so callers see a non-success code
            // instead of an empty array; surrounding whitespace defeats the match.
            if (str == "[]") {
                code = Code.EmptyResponse;
                return default;
            }
            return Extract<T>(str, out code, ref message);
        }

        public static T Extract<T>(string raw, out int code, ref string message) {
            try {
                // A body of "null" deserializes to null and is still reported as Success.
                var result = JsonConvert.DeserializeObject<T>(raw, settings);
                code = Code.Success;
                return result;

            } catch (Exception) {
                try {        
                    var errors = JsonConvert.DeserializeObject<Error[]>(raw, settings);
                    code = Code.ErrorResponse;
                    // Entries are appended to the prior message with no separator. For example, a
                    // null start with entries {5,"a"} and {7,"b"} gives "5 : a7 : b". A null error
                    // array throws here and falls to ExtractionFailed.
                    message = errors.Aggregate(message, (current, error) => current + $"{error.code} : {error.message}");

                    return default;

                } catch (Exception e) {
                    code = Code.ExtractionFailed;
                    message = e.Message;
                    return default;
                }            
            }
            
        }

        public struct Error {
            public int code;
            public string message;
        }
    }
}
