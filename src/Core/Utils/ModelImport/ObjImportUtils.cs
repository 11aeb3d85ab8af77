/*
 * Converts tokens of OBJ lines into numbers, vectors and polygons; token 0 is the keyword and
 * values start at index 1. Numbers are read with the invariant culture. Positions go through
 * ToUnitySpaceConverter, while texture coordinates are kept as read. GetPolygon picks a face
 * parser by how many slash-separated parts the first vertex token has.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Core.Utils.ModelImport
{
    public static class ObjImportUtils
    {
        /// <summary>
        /// Logs a failed conversion to the console and rethrows it. For example, "abc" raises a
        /// FormatException.
        /// </summary>
        public static int GetInt(string value)
        {
            try
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// With the invariant culture, "1.5" parses the same under any system locale.
        /// </summary>
        public static float GetFloat(string value)
        {
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        public static Vector3 GetVector3(string[] token)
        {
            var x = GetFloat(token[1]);
            var y = GetFloat(token[2]);
            var z = GetFloat(token[3]);
            return ToUnitySpaceConverter.Vector3(x, y, z);
        }

        public static Vector2 GetVector2(string[] token)
        {
            var x = GetFloat(token[1]);
            var y = GetFloat(token[2]);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Keeps only the text before the first slash, so "3/4" gives 3. Indices are stored as
        /// written.
        /// </summary>
        public static Polygon ParseUno(string[] parseToken)
        {
            var vertexIndices = new int[parseToken.Length - 1];
            for (var i = 1; i < parseToken.Length; i++)
            {
                var vertexToken = parseToken[i].Split('/')[0];
                vertexIndices[i - 1] = GetInt(vertexToken);
            }

            return new Polygon(vertexIndices);
        }

        /// <summary>
        /// Reads "v/t" tokens, so "5/2" gives vertex 5 and texture 2. Every token needs both parts.
        /// </summary>
        public static Polygon ParseDuo(string[] parseToken)
        {
            var vertexIndices = new int[parseToken.Length - 1];
            var texCoordIndices = new int[parseToken.Length - 1];
            for (var i = 1; i < parseToken.Length; i++)
            {
                var parts = parseToken[i].Split('/');
                vertexIndices[i - 1] = GetInt(parts[0]);
                texCoordIndices[i - 1] = GetInt(parts[1]);
            }

            return new Polygon(vertexIndices, texCoordIndices);
        }

        /// <summary>
        /// For "v/t/n" the vertex and texture indices are stored and the normal is dropped, so
        /// "5/2/7" gives 5 and 2; "v//n" has no texture index and gives the vertex alone.
        /// </summary>
        public static Polygon ParseTre(string[] parseToken)
        {
            // Only the first token decides whether the texture part is empty.
            if (parseToken[1].Split('/')[1].Length == 0)
                return ParseUno(parseToken);
            var vertexIndices = new int[parseToken.Length - 1];
            var texCoordIndices = new int[parseToken.Length - 1];
            for (var i = 1; i < parseToken.Length; i++)
            {
                var parts = parseToken[i].Split('/');
                vertexIndices[i - 1] = GetInt(parts[0]);
                texCoordIndices[i - 1] = GetInt(parts[1]);
            }

            return new Polygon(vertexIndices, texCoordIndices);
        }

        /// <summary>
        /// "f 1 2 3" has one part and goes to ParseUno, "1/1" has two, and "1/1/1" has three. Four
        /// or more parts throw.
        /// </summary>
        public static Polygon GetPolygon(string[] line)
        {
            var parts = line[1].Split('/');
            switch (parts.Length)
            {
                case 1:
                    return ParseUno(line);
                case 2:
                    return ParseDuo(line);
                case 3:
                    return ParseTre(line);
                default:
                    throw new Exception();
            }
        }
    }
}
