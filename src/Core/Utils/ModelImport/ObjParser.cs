/*
 * Reads OBJ text, one line per array entry, into a list of objects and one shared vertex buffer.
 * Vertex and texture-coordinate lines go to the shared buffer. A g line opens a new object. A run
 * of face lines fills the open object's polygon queue and then closes that object. A usemtl line
 * names the material of an open object. Faces after a closed run with no new g start a fresh
 * unnamed object. ParseObjectsAsync runs the same pass on the thread pool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Core.Utils.ModelImport
{
    public static class ObjParser
    {
        public static async Task<(List<ObjectDataBuffer>, VertexDataBuffer)> ParseObjectsAsync(string[] raw)
        {
            (List<ObjectDataBuffer>, VertexDataBuffer) result = (null, null);
            await Task.Run(() =>
            {
                result = ParseObjects(raw);
            });
            return result;
        }

        public static (List<ObjectDataBuffer>, VertexDataBuffer) ParseObjects(string[] raw)
        {
            var objects = new List<ObjectDataBuffer>();
            ObjectDataBuffer current = null;
            var vertexData = new VertexDataBuffer();
            var index = 0;

            while (index < raw.Length)
            {
                if (!IsUselessLine(raw[index]))
                {
                    var tokens = OptimizeAndCut(raw[index]);
                    if (tokens[0] == "v")
                    {
                        vertexData.AddVertex(ObjImportUtils.GetVector3(tokens));
                        index++;
                        // Consumes consecutive lines of the same kind and stops at the first line
                        // of another kind.
                        while (index < raw.Length && OnTheFlow(Flow.Vertex, raw[index]))
                        {
                            tokens = OptimizeAndCut(raw[index]);
                            vertexData.AddVertex(ObjImportUtils.GetVector3(tokens));
                            index++;
                        }
                        // Steps back one line because the outer loop adds one. Without this, the
                        // line after the run would be skipped.
                        index--;
                    }
                    else if (tokens[0] == "vt")
                    {
                        vertexData.AddTexCoord(ObjImportUtils.GetVector2(tokens));
                        index++;
                        while (index < raw.Length && OnTheFlow(Flow.Texcoord, raw[index]))
                        {
                            tokens = OptimizeAndCut(raw[index]);
                            vertexData.AddTexCoord(ObjImportUtils.GetVector2(tokens));
                            index++;
                        }
                        index--;
                    }
                    else if (tokens[0] == "g")
                    {
                        current = new ObjectDataBuffer();
                        // A g with no name gets a placeholder group name.
                        current.ObjectGroup = tokens.Length < 2 ? "EmptyObjectToken" : tokens[1];
                    }
                    else if (tokens[0] == "f")
                    {
                        // Faces that come before any g get a new unnamed object and a log message.
                        if (current == null)
                        {
                            Debug.Log("Создан безымянный объект");
                            current = new ObjectDataBuffer();
                        }

                        current.Polygons.Enqueue(ObjImportUtils.GetPolygon(tokens));
                        index++;
                        // Blank and "s" lines inside a face run are skipped without ending the
                        // run; the skip moves index, so the bounds and the kind of the line after
                        // it are checked again.
                        while (index < raw.Length &&
                               (OnTheFlow(Flow.Face, raw[index]) || SkipBlankOrSmoothing(raw[index], ref index)))
                        {
                            // A skip can step past the last line, so the bounds are checked again.
                            if (index >= raw.Length) break;
                            if (!OnTheFlow(Flow.Face, raw[index])) continue;
                            tokens = OptimizeAndCut(raw[index]);
                            current.Polygons.Enqueue(ObjImportUtils.GetPolygon(tokens));
                            index++;
                        }
                        index--;
                        // Closing the object here means a later usemtl is ignored until the next
                        // g.
                        objects.Add(current);
                        current = null;
                    }
                    else if (tokens[0] == "usemtl")
                    {
                        // usemtl is ignored when no object is open or when it gives no name.
                        if (current == null)
                        {
                            Debug.Log("usemtl вне объекта. Игнор");
                        }
                        else if (tokens.Length < 2)
                        {
                            Debug.Log("Empty usemtl directive");
                        }
                        else
                        {
                            current.MaterialName = tokens[1];
                        }
                    }
                }

                index++;
            }

            return (objects, vertexData);
        }

        private static bool OnTheFlow(Flow flow, string raw)
        {
            // Lines of three characters or fewer never continue a run. "v " is required so
            // vertices are not mixed with "vt" lines; a face only needs a leading 'f'.
            if (raw.Length <= 3) return false;

            return (flow == Flow.Vertex && raw[0] == 'v' && raw[1] == ' ')
                   || (flow == Flow.Texcoord && raw[0] == 'v' && raw[1] == 't')
                   || (flow == Flow.Face && raw[0] == 'f');
        }

        private static bool IsUselessLine(string line)
        {
            // Lines of two characters or fewer are skipped entirely.
            return line.Length <= 2 || string.IsNullOrEmpty(line);
        }

        private static string[] OptimizeAndCut(string line)
        {
            // Each double space becomes one space, so a run of four spaces becomes two.
            return line.Trim().Replace("  ", " ").Split(' ');
        }

        /// <summary>
        /// Advances index past an empty line or an 's' line and reports whether it did.
        /// </summary>
        internal static bool SkipBlankOrSmoothing(string line, ref int index)
        {
            var skip = string.IsNullOrEmpty(line) || line[0] == 's';
            if (skip) index++;
            return skip;
        }
    }
}
