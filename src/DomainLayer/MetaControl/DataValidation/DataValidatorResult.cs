using System.Collections.Generic;

namespace DomainLayer.MetaControl.DataValidation
{
    /// <summary>
    /// What the comparison of a local and a remote record decided, with the files to fetch and to drop.
    /// </summary>
    public class DataValidatorResult<T>
    {
        public Status status;
        public T data;
        public IEnumerable<string> newContent;
        public IEnumerable<string> legacyContent;
    }
}
