/*
 * Accumulates positions and texture coordinates in file order; MakeMesh reads them at a polygon's
 * 1-based index minus one, so call order fixes what each index means.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils.ModelImport
{
    public class VertexDataBuffer
    {
        public readonly List<Vector3> Vertex;
        public readonly List<Vector2> TexCoord;

        public VertexDataBuffer()
        {
            Vertex = new List<Vector3>();
            TexCoord = new List<Vector2>();
        }

        public void AddVertex(Vector3 value)
        {
            Vertex.Add(value);
        }

        public void AddTexCoord(Vector2 value)
        {
            TexCoord.Add(value);
        }
    }
}
