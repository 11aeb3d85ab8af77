/*
 * Compares a local and a remote meta record asynchronously, optionally ignoring nested content.
 */
using System.Threading.Tasks;

namespace DomainLayer.MetaControl.DataValidation
{
    public interface IDataValidator
    {
        Task<DataValidatorResult<T>> Validate<T>(T local, T remote, bool ignoreNested) where T : IMetaStruct;
    }
}
