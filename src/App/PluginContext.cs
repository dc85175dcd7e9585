/*
 * Puts in one place the host services from Resto.Front.Api.PluginContext, the shared kernel with
 * its cache, and the logger that the plug-in sets. Each getter reads anew on every call, so it
 * follows whatever was set last.
 */
using LazyCache;
using Ninject;
using Plugin.Extension;
using Resto.Front.Api;
using Serilog;

namespace UniversalCommunicatorPlugin.App
{
	internal static class PluginContext
	{
		public static IOperationService Operations => Resto.Front.Api.PluginContext.Operations;
		public static INotificationService Notifications => Resto.Front.Api.PluginContext.Notifications;
		public static IIntegrationService IntegrationService => Resto.Front.Api.PluginContext.IntegrationService;
		public static StandardKernel Container => ServiceProvider.Container;
		public static IAppCache AppCache => Container.Get<IAppCache>();
		public static ILogger Logger { get; set; }
	}
}
