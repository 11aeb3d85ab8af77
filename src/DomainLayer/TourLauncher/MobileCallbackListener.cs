namespace DomainLayer.TourLauncher
{
    public static class MobileCallbackListener
    {
        /// <summary>
        /// The host app's callback, told what happened by a message.
        /// </summary>
        public delegate void UnityActionEvent(string message);
    }
}
