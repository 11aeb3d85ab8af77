namespace Core.Utils.ModelImport
{
    /// <summary>
    /// The kind of line run that the OBJ parser is reading.
    /// </summary>
    internal enum Flow
    {
        Vertex,
        Texcoord,
        Face
    }
}
