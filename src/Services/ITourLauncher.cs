namespace Services
{
    /// <summary>
    /// Builds and runs tours in the scene.
    /// </summary>
    public interface ITourLauncher
    {
    }
}
