/*
 * Removes the cached data of one destination string.
 */
namespace DataAccessLayer.Caching.CacheCleaner
{
    public interface ICacheCleaner
    {
        void RemoveCacheFromDestination(string destination);
    }
}
