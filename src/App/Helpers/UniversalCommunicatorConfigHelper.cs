/*
 * Loads the communicator config from the host's configs directory. On first use it seeds the file
 * from a base file next to the plugin assembly, or from the built-in default when neither file
 * exists. Each seeding path writes its result back to the configs directory, so later loads read
 * that file.
 */
using System.IO;
using System.Reflection;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Extensions;

namespace UniversalCommunicatorPlugin.App.Helpers
{
	public static class UniversalCommunicatorConfigHelper
	{
		private const string BaseConfigFileName = "base.universalcommunicator_config.xml";
		private const string ConfigFileName = "universalcommunicator_config.xml";

		public static UniversalCommutatorConfig Load()
		{
			var path = Path.Combine(PluginContext.IntegrationService.GetConfigsDirectoryPath(), ConfigFileName);
			var result =  UniversalCommutatorConfig.Default;

			if(File.Exists(path))
			{
				// An existing file in the configs directory wins and is returned as is, without
				// being saved again.
				return File.ReadAllText(path).FromXml<UniversalCommutatorConfig>();
			}

			path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);

			if (File.Exists(path))
			{
				result = File.ReadAllText(path).FromXml<UniversalCommutatorConfig>();
				Save(result);

				return result;
			}

			Save(result);

			return result;
		}

		public static void Save(UniversalCommutatorConfig config)
		{
			File.WriteAllText(Path.Combine(PluginContext.IntegrationService.GetConfigsDirectoryPath(), ConfigFileName), config.ToXml<UniversalCommutatorConfig>());
		}
	}
}
