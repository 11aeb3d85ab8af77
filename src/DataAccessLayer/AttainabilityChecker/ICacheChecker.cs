/*
 * Checks one value to a bool, or checks many values together with an included flag.
 */
using System.Collections.Generic;

namespace DataAccessLayer.AttainabilityChecker
{
    public interface ICacheChecker
    {
        bool Check(string value);
        IEnumerable<string> Check(IEnumerable<string> value, bool included);
    }
}
