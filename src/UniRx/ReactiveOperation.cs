/*
 * Adds a list AddRange helper and a request-reply reactive operation. Execute creates a fresh
 * result subject per call and, on the next frame, sends it with the parameter to every subscriber
 * of the operation, which answers through the context's Operation observer.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace UniRx {
	public static class ReactiveCollectionExtensions {
		/// <summary>Adds the elements of the specified collection to the end of the ObservableList(T).</summary>
		public static void AddRange<T>(this IList<T> initial, IEnumerable<T> collection) {
			if (initial == null) throw new ArgumentNullException("initial");
			// A null source counts as nothing to add, while a null target throws.
			if (collection == null) return;
			foreach (var item in collection) initial.Add(item);
		}
	}

	public struct OperationContext<T, TR> {
		public T Parameter { get; }
		public IObserver<TR> Operation { get; }

		public OperationContext(T parameter, IObserver<TR> operation) {
			this.Parameter = parameter;
			this.Operation = operation;
		}
	}

	public class ReactiveOperation<T, TR> : IReactiveOperation<T, TR>, IDisposable {
		readonly Subject<OperationContext<T, TR>> trigger = new Subject<OperationContext<T, TR>>();

		public IObservable<TR2> Execute<TR2>(T parameter) where TR2 : TR {
			// OfType passes on only results of subtype TR2 and drops the rest.
			return Execute(parameter).OfType<TR, TR2>();
		}

		public IObservable<TR> Execute(T parameter) {
			var operation = new Subject<TR>();
			// push next frame
			Observable.NextFrame().Subscribe(_ => trigger.OnNext(new OperationContext<T, TR>(parameter, operation)));
			return operation;
		}

		public IDisposable Subscribe(IObserver<OperationContext<T, TR>> observer) {
			return trigger.Subscribe(observer);
		}

		public void Dispose() {
			// Ends handler subscriptions through the trigger; result subjects already handed out
			// are left as they are.
			if (trigger != null) trigger.Dispose();
		}
	}
}
