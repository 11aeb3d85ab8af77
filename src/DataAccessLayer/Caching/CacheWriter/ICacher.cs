/*
 * Takes a RequestResult and writes it to the cache.
 */
namespace DataAccessLayer.Caching.CacheWriter
{
    public interface ICacher
    {
        void Cache(RequestResult result);
    }
}
