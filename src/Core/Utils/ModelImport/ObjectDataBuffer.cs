/*
 * Collects one object group's name, material name and polygons; ExecuteWithDividing reads the
 * polygons and names meshes after the group.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils.ModelImport
{
    public class ObjectDataBuffer
    {
        public string ObjectGroup { get; set; }
        public string MaterialName { get; set; }
        public readonly Queue<Polygon> Polygons = new Queue<Polygon>();
    }
}
