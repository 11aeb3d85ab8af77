/*
 * Turns the lines of a .mtl file into a list of MTLMaterial objects. ParseLines splits each line
 * on spaces and tabs and looks up the first token in a static table of operators that the static
 * constructor builds once. Each operator edits the shared results list: "newmtl" appends a
 * material, and the map operators fill in fields of the most recently appended one. The returned
 * materials therefore follow file order.
 */
namespace DefaultNamespace {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    public class MTLParser {
        /// <summary>
        /// Keyed by a line's first token using the default case-sensitive string comparison; tokens
        /// with no entry, such as other .mtl keywords, are skipped.
        /// </summary>
        private static readonly Dictionary<string, Operator> operators;

        private abstract class Operator {
            /// <summary>
            /// Updates materials information on current operator
            /// </summary>
            /// <param name="parameters">List of parameters in single line</param>
            /// <param name="materials">Global list of materials for current .mtl file</param>
            public abstract void Change(string[] parameters, List<MTLMaterial> materials);
        }

        private class NewMaterialOperator : Operator {
            public override void Change(string[] parameters, List<MTLMaterial> materials) {
                materials.Add(new MTLMaterial(parameters[1]));
            }
        }

        private class MapKaOperator : Operator {
            public override void Change(string[] parameters, List<MTLMaterial> materials) {
                // Writes to the last material; a map line before any newmtl indexes -1 and throws,
                // which ParseLines catches and logs before moving on.
                materials[materials.Count - 1].map_Ka = parameters[1];
            }
        }

        private class MapKdOperator : Operator {
            public override void Change(string[] parameters, List<MTLMaterial> materials) {
                materials[materials.Count - 1].map_Kd = parameters[1];
            }
        }


        static MTLParser() {
            operators = new Dictionary<string, Operator>();
            operators.Add("newmtl", new NewMaterialOperator());
            operators.Add("map_Ka", new MapKaOperator());
            operators.Add("map_Kd", new MapKdOperator());
        }

        public List<MTLMaterial> ParseLines(string[] lines) {
            var results = new List<MTLMaterial>();

            var separators = new[] { ' ', '\t' };
            foreach (var line in lines) {
                if (line.Length == 0)
                    continue;

                // Only a '#' in the first column marks a comment line.
                if (line[0] == '#')
                    continue;

                // For example "map_Kd  wood.png" gives ["map_Kd", "wood.png"]; only the second
                // token is stored, so a file name containing spaces is cut at the first one.
                var parameters = line.Split(separators,
                    StringSplitOptions.RemoveEmptyEntries);

                if (parameters.Length == 0)
                    continue;

                Operator o;
                if (operators.TryGetValue(parameters[0], out o))
                {
                    try
                    {
                        o.Change(parameters, results);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Error parsing material. " + e.Message + " " + e.StackTrace);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Reads .mtl file and changes it to the list of MTLMaterial
        /// </summary>
        /// <param name="path">Path to .mtl file</param>
        public List<MTLMaterial> Parse(string path) {
            return ParseLines(File.ReadAllLines(path));
        }
    }
}
