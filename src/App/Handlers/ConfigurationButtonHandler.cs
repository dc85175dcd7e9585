/*
 * Adds two buttons to the host's plugins menu: one opens the configuration dialog, the other
 * refreshes cached organization and menu data. Both button registrations go into the caller's
 * CompositeDisposable, so they are removed when that container is disposed, not by this class's
 * empty Dispose. The cache and clients are resolved from the plugin container after the buttons
 * are added.
 */
using Clients.Ixtano.Interfaces;
using LazyCache;
using Ninject;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Reactive.Disposables;
using System.Windows;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Wpf.Views;

namespace UniversalCommunicatorPlugin.App.Handlers
{
	internal sealed class ConfigurationButtonHandler : IDisposable
	{
		private readonly ILogger _logger;
		private readonly IAppCache _cache;
		private readonly IMenuItemsClient _menu;
		private readonly IOrganizationClient _organization;
		private readonly IIxtanoConfig _ixtanoConfig;
		
		public ConfigurationButtonHandler(CompositeDisposable disposables,	ILogger logger)
		{
			PluginContext.Operations.AddButtonToPluginsMenu("UC: Конфигурация", ShowConfigurationView)
				.DisposeWith(disposables);

			PluginContext.Operations.AddButtonToPluginsMenu("UC: Синхронизация данных Ixtano EPOS", UpdateIxtanoData)
				.DisposeWith(disposables);

			_logger = logger;
			_cache = PluginContext.Container.Get<IAppCache>();
			_menu = PluginContext.Container.Get<IMenuItemsClient>();
			_organization = PluginContext.Container.Get<IOrganizationClient>();
			_ixtanoConfig = PluginContext.Container.Get<IIxtanoConfig>();
		}

		/// <summary>
		/// Drops the cached entries, then calls each client again. Any exception from a client is
		/// shown to the user for two minutes rather than logged, and the success message appears
		/// only if both calls finish.
		/// </summary>
		private void UpdateIxtanoData((IViewManager, IReceiptPrinter) obj)
		{
			try
			{
				_cache.Remove("IxtanoOrganization");
				_menu.GetMenuItems();

				_cache.Remove("IxtanoMenu");
				_organization.GetOrganization(_ixtanoConfig.TerminalId);

				PluginContext.Operations.AddNotificationMessage("Данные Ixtano успешно обновлены", TimeSpan.FromSeconds(30));
			}
			catch (Exception e)
			{
				PluginContext.Operations.AddErrorMessage("Данные Ixtano не удалось обновить: " + e.Message, TimeSpan.FromMinutes(2));
			}
		}

		private void ShowConfigurationView((IViewManager, IReceiptPrinter) arg)
		{
			try
			{
				// Dispatcher.Invoke runs the modal dialog on the UI thread and blocks the caller
				// until the dialog closes. The view gets the view manager from the tuple.
				Application.Current.Dispatcher.Invoke(() => ConfigurationView.Generator(arg.Item1).ShowDialog());
			}
			catch (Exception e)
			{
				_logger.Error(e, e.Message);
			}
		}

		public void Dispose()
		{
		}
	}
}
