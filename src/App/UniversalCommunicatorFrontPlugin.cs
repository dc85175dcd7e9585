/*
 * Plug-in entry point that wires everything up in its constructor. It opens a daily rolling log
 * under the configs directory and builds one in-memory cache and one Ixtano client. It binds
 * these, together with the converter, the fiscal-module client and the fiscal data service, into a
 * new kernel stored in ServiceProvider.Container, and then creates the cafe-session and button
 * handlers. Everything that needs disposing goes into one CompositeDisposable, which Dispose
 * releases in the order it was added; the logger is added after both handlers.
 */
using System.IO;
using System.Reactive.Disposables;
using Clients.Ixtano;
using Clients.Ixtano.Interfaces;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Ninject;
using Plugin.Extension;
using Resto.Front.Api;
using Serilog;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorPlugin.App.Handlers;
using UniversalCommunicatorPlugin.App.Helpers;

namespace UniversalCommunicatorPlugin.App
{
	public sealed class UniversalCommunicatorFrontPlugin : IFrontPlugin
	{
		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		public UniversalCommunicatorFrontPlugin()
		{
			// Resto.Front.Api.PluginContext.IntegrationService must be set before this runs, or
			// this line throws NullReferenceException.
			var configsDirectory = PluginContext.IntegrationService.GetConfigsDirectoryPath();
			var logger = new LoggerConfiguration()
				.WriteTo.File(Path.Combine(configsDirectory, "logs", "UniversalCommunicatorPlugin.log"), rollingInterval: RollingInterval.Day)
				.CreateLogger();
			PluginContext.Logger = logger;

			var cache = new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
			var ixtano = new IxtanoClient(cache, configsDirectory);
			var fiscalDataService = new FiscalDataService().DisposeWith(_disposables);

			// Each plug-in built replaces the static container, so the bindings from an earlier
			// plug-in are gone.
			var kernel = ServiceProvider.Container = new StandardKernel();
			kernel.Bind<IAppCache>().ToConstant(cache);
			// The one IxtanoClient serves three interfaces, so config, menu and organization
			// lookups all share its cache.
			kernel.Bind<IIxtanoConfig>().ToConstant(ixtano);
			kernel.Bind<IMenuItemsClient>().ToConstant(ixtano);
			kernel.Bind<IOrganizationClient>().ToConstant(ixtano);
			kernel.Bind<IUniversalCommunicatorClient>().ToConstant(new UniversalCommunicatorClient());
			kernel.Bind<IOrderConverter>().ToConstant(new OrderConverter(ixtano, PluginContext.Operations, ixtano, ixtano, cache, UniversalCommunicatorConfigHelper.Load()));
			kernel.Bind<IFiscalDataService>().ToConstant(fiscalDataService);

			new CafeSessionHandler(_disposables, logger).DisposeWith(_disposables);
			new ConfigurationButtonHandler(_disposables, logger).DisposeWith(_disposables);
			logger.DisposeWith(_disposables);
		}

		public void Dispose()
		{
			_disposables.Dispose();
		}
	}
}
