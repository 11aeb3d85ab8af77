using System;

namespace UniRx {
	/// <summary>
	/// An operation whose handlers subscribe to its calls and report each call's results.
	/// </summary>
	public interface IReactiveOperation<T, TR> : IObservable<OperationContext<T, TR>> {
		IObservable<TR> Execute(T parameter);
	}
}
