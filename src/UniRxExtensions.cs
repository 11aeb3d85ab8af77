/*
 * Turns a Progress<T>'s ProgressChanged event into a UniRx observable of the reported values.
 */
using System;

using UniRx;
using UnityEngine;

public static class UniRxExtensions
{
	public static IObservable<T> AsObservable<T>(this Progress<T> progress)
	{
		return Observable.FromEvent<EventHandler<T>, T>(
			eventHandler => (sender, i) => eventHandler(i),
			h => progress.ProgressChanged += h,
			h => progress.ProgressChanged -= h);
	}
}
