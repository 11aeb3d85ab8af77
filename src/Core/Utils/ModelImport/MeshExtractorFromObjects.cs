/*
 * Turns 1-based indexed polygon data into Unity meshes. ExecuteWithDividing fan-triangulates
 * non-triangle polygons, splits the triangle list into batches of 16000 and lazily yields one mesh
 * per batch via MakeMesh. MakeMesh gives every triangle corner its own vertex, looks up positions
 * and UVs by index minus one, then reverses each triangle's winding before computing normals and
 * bounds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Core.Utils.ModelImport
{
    
    static class BatchExtension
    {
        /// <summary>
        /// Inner batches share the outer enumerator, so each must be fully consumed before the next
        /// is requested, as ToList does below; e.g. five items with size 2 give [1,2], [3,4], [5].
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int batchSize)
        {
            using (var enumerator = source.GetEnumerator())
                while (enumerator.MoveNext())
                    yield return YieldBatchElements(enumerator, batchSize - 1);
        }
        
        /// <summary>
        /// Yields the already-current element, then up to batchSize more, so with batchSize - 1
        /// passed in each batch holds the requested size.
        /// </summary>
        private static IEnumerable<T> YieldBatchElements<T>(IEnumerator<T> source, int batchSize)
        {
            yield return source.Current;
            for (var i = 0; i < batchSize && source.MoveNext(); i++)
                yield return source.Current;
        }
    }
    
    public static class MeshExtractorFromObjects
    {
        public static Mesh MakeMesh(List<Polygon> triangles, VertexDataBuffer vertexDataBuffer, string name)
        {
            // Three unshared vertices per triangle, so a 16000-triangle batch gives 48000
            // vertices, under the 65535 limit of 16-bit mesh indices.
            var vertices = new Vector3[triangles.Count * 3];
            var uv = new Vector2[triangles.Count * 3];
            var indices = new int[triangles.Count * 3];
            
            // UVs are written for every triangle once any one has them; a lookup failure inside
            // the try is logged and rethrown.
            var hasTexCoords = triangles.Any(polygon => polygon.HasTexCoords);
            
            Debug.Log($"Меш {name} {(hasTexCoords ? "c UV" : "без UV")}");
            
            int currentVertIndex = 0, currentIndex = 0;
            foreach (var polygon in triangles)
                for (var j = 0; j < 3; j++)
                {
                    var vi = polygon.V[j]; //Vert index
                    // Indices are 1-based, so index 1 reads Vertex[0]; an index of 0 or past the
                    // end throws ArgumentOutOfRangeException.
                    vertices[currentVertIndex] = vertexDataBuffer.Vertex[vi-1];
                    if(hasTexCoords) 
                    {
                        try {
                        var vti = polygon.Vt[j]; //Text index
                        uv[currentVertIndex] = vertexDataBuffer.TexCoord[vti-1];
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Кто-то наебал с uv");
                        throw;
                        }
                    }
					// Indices run 0, 1, 2, ... in step with the vertices because no vertex is
					// shared.
					indices[currentIndex] = currentVertIndex;
                    ++currentIndex;
                    ++currentVertIndex;
                }
			// Swaps the first and third index of each triangle, flipping its winding; e.g. 0,1,2
			// becomes 2,1,0.
			MeshExtractorFromObjectsUtils.RevertTriangles(indices);

			var newMesh = new Mesh {name = name};

            newMesh.Clear (false);
            newMesh.vertices = vertices;
            newMesh.triangles = indices;
            if (hasTexCoords)
                newMesh.uv = uv;
            // Normals are computed after the reversal, so they follow the flipped winding.
            newMesh.RecalculateNormals();
            newMesh.RecalculateBounds();
            return newMesh;
        }

        /// <summary>
        /// Lazy: nothing is triangulated until the result is enumerated, and the Polygons queue is
        /// read by foreach without being dequeued.
        /// </summary>
        public static IEnumerable<Mesh> ExecuteWithDividing
            (ObjectDataBuffer objectData, VertexDataBuffer vertexDataBuffer)
        {
            var triangles = new List<Polygon>();
            foreach (var polygon in objectData.Polygons)
            {
                if (polygon.IsTriangle)
                    triangles.Add(polygon);
                else
                {
                    var genTriangles = MeshExtractorFromObjectsUtils.TriangulateConvex(polygon);
                    Debug.Log($"Триангулировано {genTriangles.Count()} треугольников из полигона");
                    triangles.AddRange(genTriangles);
                }
            }

            // Every mesh from one object gets the same name, its ObjectGroup.
            foreach (var batch in triangles.Batch(16000))
                yield return MakeMesh(batch.ToList(), vertexDataBuffer, objectData.ObjectGroup);
        }
    }

    public static class MeshExtractorFromObjectsUtils
    {
        /// <summary>
        /// Fan triangulation from the first vertex, valid for convex polygons: 1,2,3,4 yields
        /// (1,2,3) and (1,3,4); fewer than three indices yield nothing.
        /// </summary>
        public static IEnumerable<Polygon> TriangulateConvex(Polygon polygon)
        {
            for (var i = 2; i < polygon.V.Length; i++)
            {
                var v1 = polygon.V[0];
                var v2 = polygon.V[i - 1];
                var v3 = polygon.V[i];

                if (polygon.HasTexCoords)
                {
                    var tv1 = polygon.Vt[0];
                    var tv2 = polygon.Vt[i - 1];
                    var tv3 = polygon.Vt[i];
                    yield return new Polygon(new[] {v1, v2, v3}, new[] {tv1, tv2, tv3});
                }
                else
                    yield return new Polygon(new[] {v1, v2, v3});
            }
        }

        public static void RevertTriangles(int[] triangles)
        {
            // The Length - 2 bound skips a trailing partial group when the length is not a
            // multiple of three.
            for (var i = 0; i < triangles.Length - 2; i += 3)
            {
                var temp = triangles[i];
                triangles[i] = triangles[i + 2];
                triangles[i + 2] = temp;
            }
        }
    }
}
