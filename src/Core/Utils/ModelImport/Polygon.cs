/*
 * Holds one face's 1-based vertex indices and optional texture-coordinate indices; HasTexCoords is
 * set by which constructor is used, not by the array's contents.
 */
namespace Core.Utils.ModelImport
{
    public struct Polygon
    {
        public readonly int[] V; // Indices of vertices
        public readonly int[] Vt; // Indices texture coordinates
        /// <summary>
        /// A default-constructed Polygon has null V, so reading this throws NullReferenceException.
        /// </summary>
        public bool IsTriangle => V.Length == 3;

        public bool HasTexCoords { get; }

        public Polygon(int[] vertexIndices)
        {
            V = vertexIndices;
            HasTexCoords = false;
            Vt = null;
        }

        public Polygon(int[] vertexIndices, int[] texCoordsIndices)
        {
            V = vertexIndices;
            Vt = texCoordsIndices;
            HasTexCoords = true;
        }
    }
}
