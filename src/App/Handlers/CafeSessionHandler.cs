/*
 * Ties the host's cafe session opening and closing notifications to the communicator client, which
 * opens or closes a Z report, and reports the outcome to the user. The constructor subscribes both
 * handlers and adds the subscriptions to the caller's CompositeDisposable. Disposing this handler
 * therefore disposes that shared container and everything else registered in it. Each handler
 * shows a 20-second notification on success. When the client returns false, it shows an error
 * message and writes a log entry instead.
 */
using System;
using System.Reactive.Disposables;
using Clients.Ixtano.Interfaces;
using Ninject;
using Plugin.Extension;
using Serilog;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Extensions;

namespace UniversalCommunicatorPlugin.App.Handlers
{
	internal sealed class CafeSessionHandler : IDisposable
	{
		private bool disposedValue;
		/// <summary>
		/// Disposing this container here ends both subscriptions, and also anything else the caller
		/// added to the same container.
		/// </summary>
		private CompositeDisposable _disposable;

		private readonly IUniversalCommunicatorClient _client;
		private readonly ILogger _logger;

		public CafeSessionHandler(CompositeDisposable compositeDisposable, ILogger logger)
		{
			_disposable = compositeDisposable;

			_client = ServiceProvider.Container.Get<IUniversalCommunicatorClient>();
			_logger = logger;

			PluginContext.Notifications.CafeSessionOpening.Subscribe(OpenSession).DisposeWith(_disposable);
			PluginContext.Notifications.CafeSessionClosing.Subscribe(CloseSession).DisposeWith(_disposable);
		}

		/// <summary>
		/// The tuple from the notification is ignored; only the client's boolean result decides
		/// which message appears.
		/// </summary>
		private void CloseSession((Resto.Front.Api.IReceiptPrinter, Resto.Front.Api.UI.IViewManager) obj)
		{
			if (_client.CloseZReport())
			{
				PluginContext.Operations.AddNotificationMessage("Смена успешно закрыта", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(20));
			}
			else 
			{
                PluginContext.Operations.AddErrorMessage("Произошел сбой при закрытии смены", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(20));
				_logger.Error("Произошел сбой при закрытии смены");
            }
		}

		/// <summary>
		/// Mirrors CloseSession: the tuple is unused, and the client's boolean alone picks the
		/// success or error path.
		/// </summary>
		private void OpenSession((Resto.Front.Api.IReceiptPrinter, Resto.Front.Api.UI.IViewManager) obj)
		{
			if (_client.OpenZReport())
			{
				PluginContext.Operations.AddNotificationMessage("Смена успешно открыта", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(20));
			}
			else
			{
				PluginContext.Operations.AddErrorMessage("Произошел сбой при открытии смены", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(20));
				_logger.Error("Произошел сбой при открытии смены");
			}
		}

		/// <summary>
		/// Guarded by disposedValue, so repeated calls do nothing. The finalizer path passes false
		/// and leaves the container untouched.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					_disposable?.Dispose();
				}

				disposedValue = true;
			}
		}

		~CafeSessionHandler()
		{
			// Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
			Dispose(disposing: false);
		}

		public void Dispose()
		{
			// Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
