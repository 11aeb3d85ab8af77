/*
 * Parses material library lines into a map from each material name to its diffuse texture name.
 * The current material is held as a pair and recorded when the next newmtl line starts or input
 * ends, so materials without a map_Kd line are left out.
 */
using System;
using System.Collections.Generic;



namespace Core.Utils.ModelImport
{
    public static class MyMtlImporter
    {
        /// <returns>
        ///     Material name to its texture name
        /// </returns>
        public static Dictionary<string, string> GetMaterialNameToTextureNameDictionary(IEnumerable<string> rawData)
        {
            var dict = new Dictionary<string, string>();

            void FixValue((string materialName, string kdTextureName) item)
            {
                if (!string.IsNullOrEmpty(item.materialName) && !string.IsNullOrEmpty(item.kdTextureName))
                {
                    // Add throws ArgumentException if a material name appears twice with a
                    // texture.
                    dict.Add(item.materialName, item.kdTextureName);
                }
            }

            var temp = (string.Empty, string.Empty);

            foreach (var line in rawData)
            {
                if (line.Length <= 0 ||
                    line[0] == '#') continue;

                // One replace pass, so a gap of four spaces shrinks to two and Split then yields
                // an empty word.
                var trimmedData = line.Trim().Replace("  ", " ");
                var words = trimmedData.Split(' ');
                switch (words[0])
                {
                    case "newmtl":
                        FixValue(temp);
                        // A newmtl line with no name makes words[1] throw
                        // IndexOutOfRangeException.
                        temp = (words[1], string.Empty);
                        break;
                    case "map_Kd":
                        // A later map_Kd for the same material overwrites the earlier one.
                        temp.Item2 = words[1];
                        break;
                }
            }

            // Records the last material, which has no following newmtl to trigger it.
            FixValue(temp);

            return dict;
        }
    }
}
