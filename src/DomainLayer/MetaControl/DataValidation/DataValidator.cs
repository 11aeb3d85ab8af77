/*
 * Decides how a locally held record relates to its remote counterpart and which files that
 * implies. A record whose IsDefault is true counts as absent: both absent gives Skip, only remote
 * gives Create, only local gives Delete, equal gives Same, and otherwise Update. File paths come
 * from GetDownloadableFields, widened by ProvideNested unless ignoreNested is set, and remote
 * paths go through the cache check to fill newContent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataAccessLayer.AttainabilityChecker;
using Zenject;

namespace DomainLayer.MetaControl.DataValidation
{
    public class DataValidator : IDataValidator
    {
        [Inject] private ICacheChecker cache;
        [Inject] private INestedPathsExtractor nestedPathsExtractor;
        public async Task<DataValidatorResult<T>> Validate<T>(T local, T remote, bool ignoreNested) where T : IMetaStruct
        {
            var localIsNull = local.IsDefault();
            var remoteIsNull = remote.IsDefault();
            if (localIsNull && remoteIsNull)
                return new DataValidatorResult<T> {status = Status.Skip};
            if (localIsNull)
            {
                var fields = remote.GetDownloadableFields();
                if (!ignoreNested)
                    fields = await ProvideNested(fields);
                var hasNotInLocal = cache.Check(fields, false);
                return new DataValidatorResult<T>
                {
                    status = Status.Create,
                    data = remote,
                    newContent = hasNotInLocal
                };
            }

            // Only local exists, so all of its files, nested ones included, become legacy content.
            // The record goes with them, so what hangs on it can be retired too.
            if (remoteIsNull)
            {
                var fields = local.GetDownloadableFields();
                if (!ignoreNested)
                    fields = await ProvideNested(fields);
                return new DataValidatorResult<T>
                {
                    status = Status.Delete,
                    data = local,
                    legacyContent = fields
                };
            }

            var rmFields = remote.GetDownloadableFields();
            if (!ignoreNested)
                rmFields = await ProvideNested(rmFields);
            var newContent = cache.Check(rmFields, false);
            // Equals here is the struct's field-by-field comparison, in which fields holding
            // lists, arrays or dictionaries compare by reference; newContent is filled for Same as
            // well.
            if (local.Equals(remote))
            {
                return new DataValidatorResult<T>
                {
                    status = Status.Same,
                    newContent = newContent,
                    data = remote
                };
            }

            var lcFields = local.GetDownloadableFields();
            if (!ignoreNested)
                lcFields = await ProvideNested(lcFields);
            // Local paths the remote no longer lists, without duplicates and evaluated lazily;
            // e.g. local {a, b} and remote {b, c} leave {a}.
            var legacyContent = lcFields.Except(rmFields);
            return new DataValidatorResult<T>
            {
                status = Status.Update,
                newContent = newContent,
                legacyContent = legacyContent,
                data = remote
            };
        }

        private async Task<IEnumerable<string>> ProvideNested(IEnumerable<string> fields)
        {
            // Materialised once so each path is read once and the originals can lead the result;
            // each Extract is awaited in turn. With ["m.mtl", "p.jpg"] the result is both paths
            // followed by the textures found in m.mtl, as non-.mtl paths yield none. Empty input
            // leaves nested null and returns the array.
            var fieldsArray = fields as string[] ?? fields.ToArray();
            IEnumerable<string> nested = null;
            foreach (var field in fieldsArray)
            {
                nested = nested == null
                    ? await nestedPathsExtractor.Extract(field)
                    : nested.Concat(await nestedPathsExtractor.Extract(field));
            }

            IEnumerable<string> whole = nested == null ? fieldsArray : fieldsArray.Concat(nested);
            return whole;
        }
    }
}
