/*
 * Holds the local and remote base paths. Scene sets both at startup.
 */
namespace DataAccessLayer
{
    public interface IDestinationConverterSettings
    {
        string LocalPath { get; set; }
        string RemotePath { get; set; }
    }
}
