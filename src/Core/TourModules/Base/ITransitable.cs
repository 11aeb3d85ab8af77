namespace Core.TourModules.Base
{
    /// <summary>
    /// Something that can be opened into a view and closed from it.
    /// </summary>
    public interface ITransitable
    {
    }
}
