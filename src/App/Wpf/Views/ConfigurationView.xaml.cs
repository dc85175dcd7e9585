/*
 * Window for editing the config. It shows the saved config as its data context, and Save writes
 * that object back, removes the cached "UniversalCommutatorConfig" entry and closes. Generator
 * ignores the view manager it is given.
 */
using System.Windows;
using Resto.Front.Api.UI;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Helpers;

namespace UniversalCommunicatorPlugin.App.Wpf.Views
{
	public partial class ConfigurationView : Window
	{
		public ConfigurationView()
		{
			InitializeComponent();
			DataContext = UniversalCommunicatorConfigHelper.Load();
		}

		public static ConfigurationView Generator(IViewManager viewManager)
		{
			return new ConfigurationView();
		}

		private void Save(object sender, RoutedEventArgs e)
		{
			UniversalCommunicatorConfigHelper.Save((UniversalCommutatorConfig)DataContext);
			PluginContext.AppCache.Remove("UniversalCommutatorConfig");
			Close();
		}
	}
}
