// Stand-in for Clients.Ixtano, the client of the Ixtano EPOS service (not to be had here): it reads the service's data
// (terminal id, organizations by terminal, products) from ixtano.json in the configs directory and caches it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clients.Ixtano.Interfaces;
using Clients.Ixtano.Models;
using LazyCache;
using Newtonsoft.Json;

namespace Clients.Ixtano.Models
{
	public sealed class ProductDto
	{
		public Guid Id { get; set; }
		public string Ikpu { get; set; }
		public string PackageCode { get; set; }
	}

	public sealed class FiscalTimeDto
	{
		public DayOfWeek DayOfWeek { get; set; }
		public TimeSpan Start { get; set; }
		public TimeSpan End { get; set; }
	}

	public sealed class OrganizationDto
	{
		public string Inn { get; set; }
		public string Name { get; set; }
		public string Address { get; set; }
		public List<FiscalTimeDto> DineInFiscalTimes { get; set; }
		public List<FiscalTimeDto> DeliveryFiscalTimes { get; set; }
		public List<FiscalTimeDto> PickUpFiscalTimes { get; set; }
	}
}

namespace Clients.Ixtano.Interfaces
{
	public interface IIxtanoConfig
	{
		string TerminalId { get; }
	}

	public interface IMenuItemsClient
	{
		List<ProductDto> GetMenuItems();
		ProductDto GetProduct(Guid productId);
	}

	public interface IOrganizationClient
	{
		OrganizationDto GetOrganization(string terminalId);
	}
}

namespace Clients.Ixtano
{
	public sealed class IxtanoClient : IIxtanoConfig, IMenuItemsClient, IOrganizationClient
	{
		private readonly IAppCache _cache;
		private readonly string _path;
		private string _terminalId;

		public IxtanoClient(IAppCache cache, string configsDirectory)
		{
			_cache = cache;
			_path = Path.Combine(configsDirectory, "ixtano.json");
		}

		public string TerminalId => _terminalId ?? (_terminalId = Read().TerminalId);

		public List<ProductDto> GetMenuItems() => _cache.GetOrAdd("IxtanoMenu", () => Read().Products);

		public ProductDto GetProduct(Guid productId) => GetMenuItems().FirstOrDefault(q => q.Id == productId);

		public OrganizationDto GetOrganization(string terminalId) =>
			_cache.GetOrAdd("IxtanoOrganization", () => Read().Organizations).TryGetValue(terminalId, out var result) ? result : null;

		private IxtanoData Read() => JsonConvert.DeserializeObject<IxtanoData>(File.ReadAllText(_path));

		private sealed class IxtanoData
		{
			public string TerminalId { get; set; }
			public Dictionary<string, OrganizationDto> Organizations { get; set; }
			public List<ProductDto> Products { get; set; }
		}
	}
}
