using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UniRx;
using Zenject;

namespace DataAccessLayer.DataReader
{
    /// <summary>
    /// Manager for loading with Work observable.
    /// </summary>
    public class LoadingManager : IWorkManager<RequestDescription, RequestResult>
    {
        /// <summary>
        /// Convert destinations to URI web and local resourses.
        /// </summary>
        [Inject]
        private IDestinationConverter converter;
        /// <summary>
        /// Currently alive requests.
        /// </summary>
        private int alreadyInWork;
        /// <summary>
        /// The maximum number of <see cref="Work"/> calls at any given time.
        /// </summary>
        /// <remarks>
        /// Maximum is 3 because the resources of the device are limited and too many simultaneous requests can lead to a slowdown/freeze.
        /// </remarks>
        private const int MaxInWork = 3;
        /// <summary>
        /// Cookie bunch for <see cref="Work"/> call.
        /// </summary>
        public string Cookie { get; set; }
        /// <summary>
        /// Flag is able to do work now.
        /// </summary>
        /// <remarks>
        /// Based on <see cref="alreadyInWork"/>.
        /// </remarks>
        public bool IsAvailable => alreadyInWork < MaxInWork;
        /// <summary>
        /// Notifies everyone about the completion of <see cref="Work"/>.
        /// </summary>
        /// <remarks>
        /// Consider to emit request and it's handler for identifying request's result.
        /// </remarks>
        public IObservable<RequestResult> WorkIsDone => publicNotification;
        /// <summary>
        /// Public Notificator implementation <see cref="WorkIsDone"/>.
        /// </summary>
        private readonly ReactiveCommand<RequestResult> publicNotification = new ReactiveCommand<RequestResult>();
        /// <summary>
        /// Default Ctor. 
        /// </summary>
        public LoadingManager()
        {
            // decrease alreadyInWork when work is done.
            WorkIsDone.Subscribe(any => { if (alreadyInWork > 0) --alreadyInWork; });
        }
        /// <summary>
        /// Starts work if <see cref="IsAvailable"/>.
        /// </summary>
        /// <param name="request"></param>
        /// <returns> Work status: False - there are enough active works; True - work was started.</returns>
        /// <remarks>
        /// When request Force == Local:
        ///     1. Local try.
        ///     2. Notify <see cref="WorkIsDone"/> with request result.
        /// When request Force == Remote:
        ///     1. Remote try.
        ///     2. Notify <see cref="WorkIsDone"/> with request result.
        /// When request Force != Local and request Force != Remote:
        ///     1. Local try.
        ///     2. If fails -> 3.
        ///     3. Remote try.
        ///     4. Notify <see cref="WorkIsDone"/> with request result.
        /// </remarks>
        public bool AddWork(RequestDescription request)
        {
            // A false return leaves the counter unchanged; the caller must queue the request
            // itself.
            if (!IsAvailable)
                return false;
            // increase alreadyInWork for keeping it available for work
            ++alreadyInWork;

            if (request.Force == RequestDescription.ForceDirective.Local)
            {
                // local
                var localSrc = "file:///" + converter.ToLocal(request.Destination);
                // Results carry the request's logical destination, not the file or web address, so
                // listeners can match them against what they asked for.
                Work(localSrc).Subscribe(result =>
                {
                    result.Destination = request.Destination;
                    publicNotification.Execute(result);
                });
                return true;
            }
            else if (request.Force== RequestDescription.ForceDirective.Remote)
            {
                // remote
                var remoteSrc = converter.ToRemote(request.Destination);
                Work(remoteSrc).Subscribe(result =>
                {
                    result.Destination = request.Destination;
                    publicNotification.Execute(result);
                });
                return true;
            }
            else
            {
                // local, then remote otherwise - break
                var localSrc = "file:///" + converter.ToLocal(request.Destination);
                // In the fallback path the slot stays reserved across both tries, and WorkIsDone
                // fires only once, after the final outcome.
                Work(localSrc).Subscribe(result =>
                {
                    // Any failure, including an empty destination or a missing local file, falls
                    // through to the remote try.
                    if (result.Success)
                    {
                        result.Destination = request.Destination;
                        publicNotification.Execute(result);
                        return;
                    }
                    // local has failed
                    var remoteSrc = converter.ToRemote(request.Destination);
                    // The remote result is reported as is, so a fallback failure surfaces the
                    // remote status code rather than the local one.
                    Work(remoteSrc).Subscribe(result1 =>
                    {
                        result1.Destination = request.Destination;
                        publicNotification.Execute(result1);
                    });
                });
                return true;
            }

        }
        /// <summary>
        /// Work logic.
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        private IObservable<RequestResult> Work(string destination)
        {
            // A null or empty address never reaches UnityWebRequest; the result still flows
            // through the notification so the slot is freed.
            if(string.IsNullOrEmpty(destination))
                return Observable.Return(
                        new RequestResult()
                        {
                            Source = destination,
                            StatusCode = Code.EmptyDestination
                        }
                        );
            return UWRGet(destination, Cookie)
                .Select(CreateResult);

            RequestResult CreateResult(UnityWebRequest uwr)
            {
                // HTTP errors take precedence when both flags are set, and uwr.error is kept as
                // the message.
                if(uwr.isHttpError || uwr.isNetworkError)
                {
                    return new RequestResult()
                        {Source = destination, StatusCode = uwr.isHttpError ? Code.UWRHTTPError : Code.UWRNetworkError, Message = uwr.error};
                }

                // Success here only means transport success; the payload may still be an error
                // body, which the extractors detect later.
                var result = new RequestResult()
                    {Source = destination, Raw = uwr.downloadHandler.data, StatusCode = Code.Success};
                return result;
            }
        }
        /// <summary>
        /// Create <see cref="UniRx"/> operator to GET <see cref="WWW"/> with <paramref name="url"/>.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        /// <remarks>
        /// Used for legacy resources.
        /// </remarks>
        private static IObservable<WWW> GetWWW(string url)
        {
            // The WWW object is created only when the coroutine is subscribed to, not when this
            // method is called.
            return Observable.FromCoroutine<WWW>((observer, cancel) => Fetch(new WWW(url), observer, cancel));
        }
        /// <summary>
        /// Coroutine for fetching <see cref="WWW"/> www object.
        /// </summary>
        /// <param name="www"></param>
        /// <param name="observer"></param>
        /// <param name="cancel"></param>
        /// <returns></returns>
        /// <remarks>
        /// Used for legacy resources.
        /// </remarks>
        private static IEnumerator Fetch(WWW www, IObserver<WWW> observer, CancellationToken cancel)
        {
            // Disposing the WWW here means subscribers must copy what they need inside OnNext.
            using (www)
            {
                if (!www.isDone)
                {
                    yield return www;
                }
                // A cancellation that arrives during the download drops the result without calling
                // OnNext or OnCompleted.
                if (cancel.IsCancellationRequested)
                {
                    yield break;
                }
                observer.OnNext(www);
                observer.OnCompleted();
            }
        }

        private static IObservable<UnityWebRequest> UWRGet(string url, string cookie)
        {
            var request = UnityWebRequest.Get(url);
            // The header is omitted entirely when there is no cookie, rather than being sent
            // empty.
            if (!string.IsNullOrEmpty(cookie))
                request.SetRequestHeader("Cookie", cookie);
            return UwrAsObservable(request);
        }


        private static IObservable<UnityWebRequest> UwrAsObservable(UnityWebRequest uwr)
        {
            return Observable.FromCoroutine<UnityWebRequest>(
                (observer, cancellationToken) => FetchUwr(uwr, observer, cancellationToken));
        }

        private static IEnumerator FetchUwr(UnityWebRequest uwr, IObserver<UnityWebRequest> observer, CancellationToken cancellationToken)
        {
            // Cancellation is checked only before sending; once the request is sent the coroutine
            // waits for it to finish.
            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            // As with WWW above, the request is disposed once subscribers have had it.
            using (uwr)
            {
                var request = uwr.SendWebRequest();
                // The loop polls once per frame until done, so completion is always delivered on
                // the main thread.
                while (!request.isDone)
                {
                    yield return null;
                }

                observer.OnNext(uwr);
                observer.OnCompleted();
            }
        }

    }
}
