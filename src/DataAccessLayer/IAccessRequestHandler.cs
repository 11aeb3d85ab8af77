using System;

namespace DataAccessLayer
{
    /// <summary>
    /// Takes requests for destinations and tells their results.
    /// </summary>
    public interface IAccessRequestHandler
    {
        IObservable<RequestResult> PushRequest(RequestDescription description, int priority);
        bool ChangePriority(RequestDescription description, int priority);
        void Clear();
        IObservable<RequestResult> GetObservableForRequestDestination(string destination);
    }
}
