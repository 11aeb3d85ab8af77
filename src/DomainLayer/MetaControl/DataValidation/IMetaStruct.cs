using System.Collections.Generic;

namespace DomainLayer.MetaControl.DataValidation
{
    /// <summary>
    /// A meta record: its key, whether it is absent, and the files it names.
    /// </summary>
    public interface IMetaStruct
    {
        IEnumerable<string> GetDownloadableFields();
        int GetKeyField();
        bool SameKeyField(IMetaStruct other);
        bool IsDefault();
    }
}
