/*
 * Lists three player contexts, Desktop, Mobile and VR, in that order.
 */
namespace CoreOfBastards
{
    public enum PlayerContext
    {
        Desktop,
        Mobile,
        VR
    }
}
