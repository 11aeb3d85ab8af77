/*
 * Lists, asynchronously, the paths nested in a resource given its full path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DomainLayer.MetaControl.DataValidation
{
    public interface INestedPathsExtractor
    {
        Task<IEnumerable<string>> Extract(string fullPathToResource);
    }
}
