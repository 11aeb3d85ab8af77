/*
 * Finds texture files referenced by a .mtl material file. The async Extract loads the file's text
 * through the asset accessor and passes it to the text overload, which parses it with MTLParser
 * and returns each map_Ka and map_Kd path prefixed with the .mtl's directory. Paths not ending in
 * .mtl yield nothing, so every path can be passed through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DefaultNamespace;
using UniRx;
using Zenject;

namespace DomainLayer.MetaControl.DataValidation
{
    public class NestedPathsExtractor : INestedPathsExtractor
    {
        [Inject] private MTLParser mtlParser;
        [Inject] private DirectAssetAccessor.IDirectAssetAccessor access;

        public async Task<IEnumerable<string>> Extract(string fullPathToResource)
        {
            if (!HasNestedPaths(fullPathToResource))
                return Enumerable.Empty<string>();
            var request = new DataAccessLayer.RequestDescription() {Destination = fullPathToResource};
            DirectAssetAccessor.AssetAccessResult<string> result;
            try
            {
                result = await access.GetAsset<string>(request);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            // A failed load yields no nested paths, while a thrown exception is printed and
            // rethrown.
            if (!result.Success)
                return 
                    Enumerable.Empty<string>();
            return Extract(fullPathToResource, result.Asset);
        }

        public IEnumerable<string> Extract(string fullPathToResource, string data)
        {
            if (!HasNestedPaths(fullPathToResource))
                return Enumerable.Empty<string>();
            string rootDirectory = GetRootDirectory(fullPathToResource);
            // A set, so a texture shared by several materials is listed once.
            var nestedPaths = new HashSet<string>();
            List<MTLMaterial> materials = mtlParser.ParseLines(data.Split('\n'));
            foreach (MTLMaterial material in materials)
            {
                // TrimEnd drops trailing whitespace, such as a carriage return left by splitting
                // on '\n'.
                if (material.map_Ka == material.map_Kd)
                {
                    if (!string.IsNullOrEmpty(material.map_Ka))
                        nestedPaths.Add(rootDirectory + material.map_Ka.TrimEnd());
                }
                else
                {
                    if (!string.IsNullOrEmpty(material.map_Ka))
                        nestedPaths.Add(rootDirectory + material.map_Ka.TrimEnd());
                    if (!string.IsNullOrEmpty(material.map_Kd))
                        nestedPaths.Add(rootDirectory + material.map_Kd.TrimEnd());
                }
            }

            return nestedPaths;
        }
        public static string GetRootDirectory(string value)
        {
            // Keeps everything up to the last slash: "a/b/c.mtl" gives "a/b/", and a path with no
            // slash gives an empty string.
            return value.Substring(0, value.LastIndexOf('/') + 1);
        }
        public bool HasNestedPaths(string value)
        {
            // Case-sensitive, so ".MTL" is not matched.
            return value.EndsWith(".mtl");
        }
    }
}
