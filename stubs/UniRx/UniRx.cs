// Stand-in for UniRx (not served): subjects, reactive commands, properties and collections, disposables,
// and the loop-bound operators are written here; the other operators hand on to System.Reactive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) => true;
        public override string ToString() => "()";
    }

    public interface ISubject<T> : IObserver<T>, IObservable<T> { }

    public sealed class Subject<T> : ISubject<T>, IDisposable
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        private bool stopped;
        private Exception error;

        public void OnNext(T value)
        {
            if (stopped) return;
            IObserver<T>[] snapshot;
            lock (observers) snapshot = observers.ToArray();
            foreach (var o in snapshot) o.OnNext(value);
        }

        public void OnError(Exception e)
        {
            if (stopped) return;
            stopped = true;
            error = e;
            foreach (var o in Take()) o.OnError(e);
        }

        public void OnCompleted()
        {
            if (stopped) return;
            stopped = true;
            foreach (var o in Take()) o.OnCompleted();
        }

        private IObserver<T>[] Take()
        {
            lock (observers)
            {
                var all = observers.ToArray();
                observers.Clear();
                return all;
            }
        }

        /// <summary>
        /// No null check here, while UniRx's Subject throws ArgumentNullException for a null
        /// observer.
        /// </summary>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (stopped)
            {
                if (error != null) observer.OnError(error); else observer.OnCompleted();
                return Disposable.Empty;
            }
            lock (observers) observers.Add(observer);
            return Disposable.Create(() => { lock (observers) observers.Remove(observer); });
        }

        /// <summary>
        /// Once disposed, a later Subscribe here calls the observer's OnCompleted at once, while
        /// UniRx's Subject throws ObjectDisposedException instead.
        /// </summary>
        public void Dispose()
        {
            stopped = true;
            lock (observers) observers.Clear();
        }
    }

    public class ReactiveCommand<T> : IObservable<T>
    {
        private readonly Subject<T> trigger = new Subject<T>();
        public bool Execute(T parameter)
        {
            trigger.OnNext(parameter);
            // Always returns true here because this stub has no CanExecute, whereas UniRx's
            // command returns false and publishes nothing while it cannot execute.
            return true;
        }
        public IDisposable Subscribe(IObserver<T> observer) => trigger.Subscribe(observer);
    }

    public class ReactiveCommand : ReactiveCommand<Unit>
    {
        public bool Execute() => Execute(Unit.Default);
    }

    /// <summary>Subscribers get the current value first, then each change.</summary>
    public class ReactiveProperty<T> : IObservable<T>
    {
        private readonly Subject<T> changes = new Subject<T>();
        private T value;

        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                changes.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(value);
            return changes.Subscribe(observer);
        }

        public override string ToString() => value?.ToString() ?? "null";
    }

    /// <summary>
    /// This is only a plain Collection in this stub, while UniRx's ReactiveCollection also
    /// publishes adds, removes, moves, replaces and resets as observables.
    /// </summary>
    public class ReactiveCollection<T> : Collection<T> { }

    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        private readonly List<IDisposable> items = new List<IDisposable>();
        private bool disposed;

        public void Add(IDisposable item)
        {
            if (disposed) item.Dispose(); else items.Add(item);
        }

        public void Dispose()
        {
            disposed = true;
            var all = items.ToArray();
            items.Clear();
            foreach (var d in all) d.Dispose();
        }

        public int Count => items.Count;
        public bool IsReadOnly => false;
        public void Clear() { foreach (var d in items.ToArray()) d.Dispose(); items.Clear(); }
        public bool Contains(IDisposable item) => items.Contains(item);
        public void CopyTo(IDisposable[] array, int index) => items.CopyTo(array, index);
        public bool Remove(IDisposable item) { var r = items.Remove(item); if (r) item.Dispose(); return r; }
        public IEnumerator<IDisposable> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new Once(() => { });
        public static IDisposable Create(Action dispose) => new Once(dispose);
        public static IDisposable CreateWithState<TState>(TState state, Action<TState> dispose) => new Once(() => dispose(state));

        private sealed class Once : IDisposable
        {
            private Action action;
            public Once(Action action) { this.action = action; }
            public void Dispose() => Interlocked.Exchange(ref action, null)?.Invoke();
        }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>Disposed when the component is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null) disposable.Dispose();
            else component.Destroying += () => disposable.Dispose();
            return disposable;
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) =>
            source.Subscribe(new Observer<T>(_ => { }, e => throw e, () => { }));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(new Observer<T>(onNext, e => throw e, () => { }));

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> next;
            private readonly Action<Exception> error;
            private readonly Action completed;
            public Observer(Action<T> next, Action<Exception> error, Action completed) { this.next = next; this.error = error; this.completed = completed; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception e) => error(e);
            public void OnCompleted() => completed();
        }
    }

    public static class Observable
    {
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);
        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.FirstAsync(source, predicate);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        /// <summary>The timeout fires on the engine loop, as UniRx's time-based operators run on the main thread.</summary>
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) =>
            Rx.Timeout(source, dueTime, new SynchronizationContextScheduler(Engine.Context));
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> handler)
            where TException : Exception => Rx.Catch(source, handler);
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(sources);
        public static IObservable<T> Return<T>(T value) => Rx.Return(value);
        public static IObservable<T> Start<T>(Func<T> function) => Rx.Start(function);
        public static IObservable<T> ToObservable<T>(this Task<T> task) => TaskObservableExtensions.ToObservable(task);

        public static IObservable<TEventArgs> FromEvent<TDelegate, TEventArgs>(Func<Action<TEventArgs>, TDelegate> conversion,
            Action<TDelegate> addHandler, Action<TDelegate> removeHandler) => Rx.FromEvent(conversion, addHandler, removeHandler);

        public static IObservable<TR> OfType<T, TR>(this IObservable<T> source) =>
            Rx.Select(Rx.Where(source, x => x is TR), x => (TR)(object)x);

        /// <summary>Each source's last value, in the order of the sources, once all have completed.</summary>
        public static IObservable<T[]> WhenAll<T>(IEnumerable<IObservable<T>> sources)
        {
            var list = sources.ToList();
            if (list.Count == 0) return Rx.Return(new T[0]);
            return Rx.Select(Rx.Zip(list.Select(Rx.LastAsync)), values => values.ToArray());
        }

        /// <summary>Notifications are handed to the engine loop.</summary>
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => Rx.ObserveOn(source, Engine.Context);

        /// <summary>Emits once on the next frame of the loop.</summary>
        public static IObservable<Unit> NextFrame() => Rx.Create<Unit>(observer =>
        {
            var cancelled = false;
            Engine.NextFrame(() =>
            {
                if (cancelled) return;
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
            });
            return () => cancelled = true;
        });

        /// <summary>Runs the coroutine on the loop when subscribed; disposing cancels its token.</summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine) => Rx.Create<T>(observer =>
        {
            var cancel = new CancellationTokenSource();
            Engine.StartCoroutine(coroutine(observer, cancel.Token));
            return () => cancel.Cancel();
        });
    }

    public static class ObservableWWW
    {
        /// <summary>
        /// The cancellation token is dropped, so disposing the subscription leaves the request
        /// running, whereas UniRx's ObservableWWW checks the token while waiting and disposes the
        /// unfinished request.
        /// </summary>
        public static IObservable<string> Get(string url) => Observable.FromCoroutine<string>((observer, cancel) => Fetch(url, observer));

        private static IEnumerator Fetch(string url, IObserver<string> observer)
        {
            var request = UnityEngine.Networking.UnityWebRequest.Get(url);
            var operation = request.SendWebRequest();
            while (!operation.isDone) yield return null;
            // Errors arrive as a plain Exception carrying only the request's error text, whereas
            // UniRx raises a WWWErrorException that also carries the status code and response
            // headers.
            if (request.isNetworkError || request.isHttpError) observer.OnError(new Exception(request.error));
            else
            {
                observer.OnNext(request.downloadHandler.text);
                observer.OnCompleted();
            }
        }
    }
}

namespace UniRx.Triggers
{
    public sealed class ObservableUpdateTrigger : MonoBehaviour
    {
        internal readonly Subject<Unit> update = new Subject<Unit>();
        private void Update() => update.OnNext(Unit.Default);
        private void OnDestroy() => update.OnCompleted();
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component) => component.gameObject.UpdateAsObservable();

        public static IObservable<Unit> UpdateAsObservable(this GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<ObservableUpdateTrigger>() ?? gameObject.AddComponent<ObservableUpdateTrigger>();
            return trigger.update;
        }
    }
}

/// <summary>
/// await on an observable gives its last value (UniRx's awaiter). It lies in the global namespace so that
/// it is found from every file, with or without its using.
/// </summary>
public static class UniRxObservableAwaiter
{
    public static TaskAwaiter<T> GetAwaiter<T>(this IObservable<T> source) => Rx.LastAsync(source).ToTask().GetAwaiter();
}
