namespace DomainLayer.TourLauncher
{
    /// <summary>
    /// Names the regular render mode, which has no module of its own.
    /// </summary>
    public class RegularCoreModule
    {
    }
}
