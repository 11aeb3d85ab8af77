/*
 * Deletes the cache file for a destination, found through the converter's local path; a missing
 * file is skipped.
 */
using System.IO;
using Zenject;

namespace DataAccessLayer.Caching.CacheCleaner
{



    public class CacheCleanerImpl : ICacheCleaner
    {

        [Inject]
        private IDestinationConverter converter;

        public void RemoveCacheFromDestination(string destination)
        {
            string local = converter.ToLocal(destination);

            if (!File.Exists(local))
                return;

            try
            {
                // Only IOException is swallowed, leaving the file in place; other exceptions
                // propagate to the caller.
                File.Delete(local);
            }
            catch (IOException)
            {
                
            }
        }
    }
}
