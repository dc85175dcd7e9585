// Stand-in for Ninject (not served): a minimal kernel that hands out the constants bound to it.
using System;
using System.Collections.Generic;

namespace Ninject
{
	public class StandardKernel
	{
		private readonly Dictionary<Type, object> _bindings = new Dictionary<Type, object>();

		public Binding<T> Bind<T>() => new Binding<T>(this);

		public T Get<T>() => _bindings.TryGetValue(typeof(T), out var value) ? (T)value : throw new InvalidOperationException("No binding for " + typeof(T));

		public sealed class Binding<T>
		{
			private readonly StandardKernel _kernel;

			public Binding(StandardKernel kernel)
			{
				_kernel = kernel;
			}

			/// <summary>
			/// Rebinding replaces here; Ninject keeps both, and then Get fails.
			/// </summary>
			public void ToConstant(T value) => _kernel._bindings[typeof(T)] = value;
		}
	}
}
