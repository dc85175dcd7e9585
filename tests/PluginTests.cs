/*
 * xUnit tests that drive the plug-in through the in-memory host. Each test gets a fresh temp
 * configs directory with an Ixtano data file, plus a new host and a new plug-in. The tests check
 * the host's messages, the converter's sale requests, the order external data and the config
 * files. Host and plug-in both write static state (Resto.Front.Api.PluginContext and
 * ServiceProvider.Container), which is why parallel runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Clients.Ixtano.Models;
using Newtonsoft.Json;
using Ninject;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UniversalCommunicatorPlugin.Tests
{
	public sealed class PluginTests : IDisposable
	{
		/// <summary>
		/// The product ids are static, so every test's data file and orders share them; WriteIxtano
		/// gives them ikpu0/pack0 to ikpu2/pack2 in this order.
		/// </summary>
		private static readonly Guid Rice = Guid.NewGuid(), Sauce = Guid.NewGuid(), Tea = Guid.NewGuid();
		private readonly string _configs = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "uc-tests-" + Guid.NewGuid())).FullName;
		private readonly FrontHost _host;
		private readonly UniversalCommunicatorFrontPlugin _plugin;

		public PluginTests()
		{
			// The host is built before the plug-in, whose constructor reads the configs directory
			// from it.
			WriteIxtano("ООО Тест");
			_host = new FrontHost(_configs);
			_plugin = new UniversalCommunicatorFrontPlugin();
		}

		public void Dispose() => _plugin.Dispose();

		private void WriteIxtano(string name)
		{
			// Start defaults to zero and End is one day, so the dine-in window covers all of
			// today, while the empty delivery list makes AcceptFiscalChequeToday give false.
			var today = new List<FiscalTimeDto> { new FiscalTimeDto { DayOfWeek = DateTime.Now.DayOfWeek, End = TimeSpan.FromDays(1) } };
			var organization = new OrganizationDto { Inn = "301234567", Name = name, DineInFiscalTimes = today, DeliveryFiscalTimes = new List<FiscalTimeDto>() };
			var products = new[] { Rice, Sauce, Tea }.Select((id, i) => new ProductDto { Id = id, Ikpu = "ikpu" + i, PackageCode = "pack" + i });
			File.WriteAllText(Path.Combine(_configs, "ixtano.json"), JsonConvert.SerializeObject(new { TerminalId = "t1", Organizations = new { t1 = organization }, Products = products }));
		}

		private static OrderProductItem Item(Guid id, decimal cost = 100, decimal resultSum = 100) =>
			new OrderProductItem { Product = new Product { Id = id, Name = "Позиция" }, Amount = 1, Cost = cost, ResultSum = resultSum, TaxPercent = 12 };

		/// <summary>
		/// Without a payment type name the order keeps no payments; otherwise a card type of that
		/// name is registered with the host, and one payment of 100 in that type is attached.
		/// </summary>
		private SaleRequest Sale(Order order, string paymentType = "Карта", bool isForce = false)
		{
			if (paymentType != null)
			{
				var type = new PaymentType { Name = paymentType, Kind = PaymentTypeKind.Card };
				_host.PaymentTypes.Add(type);
				order.Payments = new IPaymentItem[] { new PaymentItem { Type = type, Sum = 100 } };
			}

			IOrder value = order;
			return ServiceProvider.Container.Get<IOrderConverter>().GetSaleRequest(ref value, isForce);
		}

		private void Press(string caption) => _host.Buttons[caption]((null, null));

		[Fact]
		public void ShiftOpensAndClosesOnce()
		{
			_host.SessionOpening.OnNext((null, null));
			_host.SessionOpening.OnNext((null, null));
			_host.SessionClosing.OnNext((null, null));
			_host.SessionClosing.OnNext((null, null));

			// OpenZReport and CloseZReport succeed only when the shift state changes, so each
			// second event is expected to report a failure.
			Assert.Equal(new[] { "Смена успешно открыта", "Произошел сбой при открытии смены", "Смена успешно закрыта", "Произошел сбой при закрытии смены" }, _host.Messages);
		}

		[Fact]
		public void SyncButtonReloadsIxtanoData()
		{
			Assert.Equal("ООО Тест", Sale(new Order { Items = new[] { Item(Rice) } }).CompanyName);
			WriteIxtano("ООО Новая");
			// Rewriting the file alone is expected to change nothing while the organization stays
			// cached; the sync button is expected to refresh it.
			Assert.Equal("ООО Тест", Sale(new Order { Items = new[] { Item(Rice) } }).CompanyName);

			Press("UC: Синхронизация данных Ixtano EPOS");
			Assert.Equal("ООО Новая", Sale(new Order { Items = new[] { Item(Rice) } }).CompanyName);
			Assert.Equal("Данные Ixtano успешно обновлены", _host.Messages.Last());

			File.Delete(Path.Combine(_configs, "ixtano.json"));
			Press("UC: Синхронизация данных Ixtano EPOS");
			Assert.StartsWith("Данные Ixtano не удалось обновить: ", _host.Messages.Last());
		}

		[Fact]
		public void SaleRequestCarriesItemsDiscountsAndVat()
		{
			var product = Item(Rice, 200, 180);
			product.Amount = 2;
			product.AssignedModifiers = new[] { Item(Sauce, 10, 10) };
			var compound = new OrderCompoundItem { Amount = 1, PrimaryComponent = Item(Tea, 50, 50), SecondaryComponent = Item(Rice, 50, 40), CommonModifiers = new[] { Item(Sauce, 0, 0) } };

			// The expected lines scale amounts by 1000 and money by 100. The product gives price
			// 20000, discount 2000 (200 − 180) and VAT 18000 × 12 / 112 = 1929. The sauce modifier
			// keeps amount 1000, and the zero-cost common modifier yields no line.
			var request = Sale(new Order { Items = new IOrderRootItem[] { product, compound } });

			Assert.Equal("301234567", request.CompanyInn);
			Assert.Equal(
				new[] { "ikpu0 pack0 2000 20000 2000 12 1929", "ikpu1 pack1 1000 1000 0 12 107", "ikpu2 pack2 1000 5000 0 12 536", "ikpu0 pack0 1000 5000 1000 12 429" },
				request.SaleParams.Items.Select(q => $"{q.ClassCode} {q.Barcode} {q.Amount} {q.Price} {q.Discount} {q.VatPercent} {q.Vat}"));
			// The card payment of 100 becomes 10000, and cash is the rest: the result sums are 180
			// + 10 + 50 + 40 = 280, and 28000 − 10000 = 18000.
			Assert.Equal((18000L, 10000L), (request.SaleParams.ReceivedCash, request.SaleParams.ReceivedCard));
		}

		[Fact]
		public void SaleRequestRefusesOrdersThatMustNotBeFiscalized()
		{
			var config = UniversalCommunicatorConfigHelper.Load();
			config.NotFiscalSource = "Yandex;Wolt";
			UniversalCommunicatorConfigHelper.Save(config);
			var courier = new OrderType { OrderServiceType = OrderServiceTypes.DeliveryByCourier };

			// Expected refusals, in turn: an order with no payment, a delivery from a listed
			// source ("wolt" against "Wolt", so matched regardless of case), and a payment type
			// named "Click*".
			Assert.StartsWith("К заказу не был добавлен", Assert.Throws<ArgumentException>(() => Sale(new Order { Items = new[] { Item(Rice) } }, null)).Message);
			Assert.StartsWith("Заказ поступил не из фискализируемого", Assert.Throws<ArgumentException>(() => Sale(new DeliveryOrder { Items = new[] { Item(Rice) }, OriginName = "wolt", OrderType = courier })).Message);
			Assert.StartsWith("Заказ не был фискализирован", Assert.Throws<ArgumentException>(() => Sale(new Order { Items = new[] { Item(Rice) } }, "Click*")).Message);

			// A courier delivery from an unlisted source is expected to be refused while the
			// organization has no delivery fiscal times, and to pass with isForce.
			var delivery = new DeliveryOrder { Items = new[] { Item(Rice) }, OriginName = "Сайт", OrderType = courier };
			Assert.StartsWith("Заказ не был фискализирован", Assert.Throws<ArgumentException>(() => Sale(delivery)).Message);
			Assert.Single(Sale(delivery, isForce: true).SaleParams.Items);

			// A product that is missing from the menu is expected to end in ArgumentNullException.
			Assert.Throws<ArgumentNullException>(() => Sale(new Order { Items = new[] { Item(Guid.NewGuid()) } }));
		}

		[Fact]
		public void FiscalDataReachesOrderExternalData()
		{
			var order = new Order();
			var stored = new Order();
			_host.Orders.AddRange(new[] { order, stored });
			// This order already holds data in the host, so GetFiscalInfo is expected to read it
			// from there.
			_host.ExternalData[(stored.Id, "UniversalCommunicator")] = "{\"FiscalSign\":\"7\"}";
			var service = ServiceProvider.Container.Get<IFiscalDataService>();

			service.AddFiscalInfo(new SendExternalData { Order = order.Id, Key = "UniversalCommunicator", ExternalData = "{\"FiscalSign\":\"42\"}" });
			Assert.Equal("42", service.GetFiscalInfo(order.Id).FiscalSign);

			// The write to the host is expected to arrive later, so the test polls up to 150 × 100
			// ms, about 15 seconds.
			for (var i = 0; i < 150 && !_host.ExternalData.ContainsKey((order.Id, "UniversalCommunicator")); i++)
				Thread.Sleep(100);

			Assert.Equal("{\"FiscalSign\":\"42\"}", _host.ExternalData[(order.Id, "UniversalCommunicator")]);
			Assert.Equal("7", service.GetFiscalInfo(stored.Id).FiscalSign);
			Assert.Null(service.GetFiscalInfo(Guid.NewGuid()));
		}

		[Fact]
		public void ConfigComesFromConfigsDirectoryOrBaseFile()
		{
			var path = Path.Combine(_configs, "universalcommunicator_config.xml");
			// Building the plug-in is expected to have written the config file into the configs
			// directory.
			Assert.True(File.Exists(path));
			Assert.Equal("", UniversalCommunicatorConfigHelper.Load().NotFiscalSource);

			UniversalCommunicatorConfigHelper.Save(new UniversalCommutatorConfig { NotFiscalSource = "Wolt" });
			Assert.Equal("Wolt", UniversalCommunicatorConfigHelper.Load().NotFiscalSource);

			File.Delete(path);
			var basePath = Path.Combine(Path.GetDirectoryName(typeof(UniversalCommunicatorConfigHelper).Assembly.Location), "base.universalcommunicator_config.xml");
			// With the config file deleted, Load is expected to use
			// base.universalcommunicator_config.xml beside the assembly and to copy it into the
			// configs directory.
			File.WriteAllText(basePath, "<UniversalCommutatorConfig><NotFiscalSource>Glovo</NotFiscalSource></UniversalCommutatorConfig>");
			try
			{
				Assert.Equal("Glovo", UniversalCommunicatorConfigHelper.Load().NotFiscalSource);
				Assert.Contains("Glovo", File.ReadAllText(path));
			}
			finally
			{
				File.Delete(basePath);
			}
		}
	}
}
