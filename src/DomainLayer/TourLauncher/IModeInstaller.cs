namespace DomainLayer.TourLauncher
{
    /// <summary>
    /// Installs one input device and maps it onto the tour.
    /// </summary>
    public interface IModeInstaller
    {
    }
}
