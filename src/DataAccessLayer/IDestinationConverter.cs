namespace DataAccessLayer
{
    /// <summary>
    /// Turns a destination into its cache path or its server URL.
    /// </summary>
    public interface IDestinationConverter
    {
        string ToLocal(string value);
        string ToRemote(string value);
        bool IsRemote(string value);
        bool Compare(string first, string second);
    }
}
