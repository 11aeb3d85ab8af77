/*
 * Decorator around the handler injected as "Actual". Every call passes through to it, and
 * PushRequest also hands each successful result from a remote source to the cacher as it arrives.
 * ChangePriority, Clear and GetObservableForRequestDestination delegate unchanged.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

namespace DataAccessLayer.Caching
{



    public class CacheProxy : IAccessRequestHandler
    {

        [Inject]
        private IDestinationConverter converter;

        [Inject(Id = "Actual")]
        private IAccessRequestHandler proxifiedAccessRequestHandler;

        [Inject]
        private CacheWriter.ICacher cacher;

        public IObservable<RequestResult> PushRequest(RequestDescription description, int priority)
        {
            return proxifiedAccessRequestHandler
                .PushRequest(description, priority)
                .Do(result =>
                {
                    // Sources that are not http or https URLs are not cached. Nothing is cached
                    // unless the returned stream is subscribed, because Do acts only on emitted
                    // results.
                    if (result.Success && converter.IsRemote(result.Source))
                    {
                        cacher.Cache(result);
                    }
                });
        }

        public bool ChangePriority(RequestDescription description, int priority) 
            => proxifiedAccessRequestHandler.ChangePriority(description, priority);

        public void Clear() 
            => proxifiedAccessRequestHandler.Clear();

        public IObservable<RequestResult> GetObservableForRequestDestination(string destination) 
            => proxifiedAccessRequestHandler.GetObservableForRequestDestination(destination);
    }
}
