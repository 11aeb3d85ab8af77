/*
 * Lists the three input modes: mouse, mobile and cardboard.
 */
namespace DomainLayer.TourLauncher
{
    public enum InputMode
    {
        Mouse,
        Mobile,
        Cardboard
    }
}
