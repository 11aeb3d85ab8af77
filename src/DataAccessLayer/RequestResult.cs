/*
 * Outcome of one request. Success is true only when StatusCode equals Code.Success, and ToString
 * shows Message instead of "Ok" when it failed.
 */
using UnityEngine.Networking;

namespace DataAccessLayer
{



    public struct RequestResult
    {

        public string Destination;

        public string Source;

        public int StatusCode;

        public string Message;

        public byte[] Raw;

        public bool Success => StatusCode == Code.Success;

        public override string ToString()
        {
            return string.Format("Destination: {0}\n" + "Source: {1}\n" + "Status: {2}", Destination, Source, Success ? "Ok" : Message);
        }
    }
}
