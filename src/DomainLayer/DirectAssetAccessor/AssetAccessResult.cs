using DataAccessLayer;

namespace DomainLayer.DirectAssetAccessor {
    /// <summary>
    /// Asset + status
    /// </summary>
    public struct AssetAccessResult<T> {
        /// <summary>
        /// <see cref="Code"/>
        /// </summary>
        public bool Success => StatusCode == Code.Success;
        /// <summary>
        /// Holds the default value whenever Success is false.
        /// </summary>
        public T Asset;
        /// <summary>
        /// Mostly from constructors of <see cref="RequestResult"/>
        /// </summary>
        public int StatusCode;
        public string Message;
        public override string ToString()
        {
            // On failure the text shows Message, which may be null.
            return $"AssetType: {typeof(T)}\nStatus: {(Success ? "Ok" : Message)}";
        }
    }
}
