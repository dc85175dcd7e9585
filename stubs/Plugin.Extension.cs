// Stand-in for Plugin.Extension, the maker's shared plug-in helpers (not served): the shared kernel and DisposeWith.
using System;
using System.Reactive.Disposables;
using Ninject;

namespace Plugin.Extension
{
	public static class ServiceProvider
	{
		public static StandardKernel Container { get; set; }
	}

	public static class DisposableExtensions
	{
		public static T DisposeWith<T>(this T disposable, CompositeDisposable disposables) where T : IDisposable
		{
			disposables.Add(disposable);
			return disposable;
		}
	}
}
