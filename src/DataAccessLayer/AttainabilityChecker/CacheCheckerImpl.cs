/*
 * Checks whether destinations have a cache file by mapping each to its local path with the
 * injected converter and calling File.Exists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Zenject;

namespace DataAccessLayer.AttainabilityChecker
{




    public class CacheCheckerImpl : ICacheChecker
    {

        [Inject]
        private IDestinationConverter converter;

        public bool Check(string value)
        {
            var destination = converter.ToLocal(value);
            return File.Exists(destination);
        }

        public IEnumerable<string> Check(IEnumerable<string> value, bool included)
        {
            // Lazy filter: included true keeps cached destinations and false keeps uncached ones,
            // with files checked only when enumerated.
            return value.Where(s => included == File.Exists(converter.ToLocal(s)));
        }
    }
}
