/*
 * Validates local/remote metadata pairs through the injected IDataValidator. It returns the
 * results as one merged observable that delivers on the main thread, one result per pair in the
 * order they finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DomainLayer.MetaControl.DataValidation;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Zenject;

namespace DomainLayer.MetaControl
{
    public class ValidationController
    {
        [Inject] private IDataValidator dataValidator;
        
        public IObservable<DataValidatorResult<T>> Validate<T>(List<Tuple<T, T>> metaPairsList, bool ignoreNested, IProgress<int> progress)
        where T : IMetaStruct
        {
            IObservable<DataValidatorResult<T>> observable;

            // An empty list still yields a single default result and reports progress 0, so the
            // returned observable emits once and completes.
            if (metaPairsList.Count == 0)
            {
                Debug.Log("Пустые пары!");
                observable = Observable.Return(default(DataValidatorResult<T>));
                if (progress != null)
                    observable = observable.Do(any => progress.Report(0));

                return observable;
            }
            
            var rest = metaPairsList.Count;
            
            observable = null;
            foreach (var pair in metaPairsList)
            {
                if(observable == null)
                    observable = Validate(pair.Item1, pair.Item2, ignoreNested);
                else observable = Observable.Merge(observable, Validate(pair.Item1, pair.Item2, ignoreNested));
            }

            // Reports the number of pairs still outstanding after each result: with 3 pairs the
            // reports are 2, 1, 0.
            if(progress != null)
                observable = observable.Do(any => progress.Report(--rest));

            return observable;
        }
        
        public IObservable<DataValidatorResult<T>> Validate<T>(T local, T remote, bool ignoreNested)
            where T : IMetaStruct
        {
            // The validator's async result is resumed on Unity's main thread. If none arrives
            // within 3 seconds, it is replaced by a Skip result, and Debug.Break pauses the editor
            // at that point.
            return dataValidator.Validate(local, remote, ignoreNested)
                .ToObservable()
                .ObserveOnMainThread()
                .Timeout(TimeSpan.FromSeconds(3))
                .Catch((TimeoutException ex) =>
                {
                    Debug.Log("Validation timeout!");
                    Debug.Break();
                    return Observable.Return(new DataValidatorResult<T>{status = Status.Skip});
                });
        }
    }
}
