/*
 * Decodes raw bytes into a T, reporting a code and a message.
 */
namespace DomainLayer.DirectAssetAccessor
{
    public interface IAssetExtractor
    {
        T Extract<T>(byte[] raw, out int code, ref string message);
    }
}
