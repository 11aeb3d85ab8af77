using UnityEngine;

namespace DomainLayer.TourLauncher
{
    /// <summary>
    /// Shows a short message to the user.
    /// </summary>
    public class ToastController : MonoBehaviour
    {
        public string Message { get; private set; }

        public void ShowMessage(string message)
        {
            Message = message;
            gameObject.SetActive(true);
            Debug.Log("Toast: " + message);
        }
    }
}
