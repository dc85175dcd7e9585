/*
 * Runs the plug-in once against the in-memory host. It copies the Ixtano data file named by the
 * first argument into a fresh temp configs directory and starts the plug-in. It opens the cafe
 * session, presses the sync button and builds an order from the first three menu products. It
 * prints that order's sale request as JSON, stores and prints fiscal data for it, closes the
 * session and prints every message the host collected.
 */
using System;
using System.IO;
using Clients.Ixtano.Interfaces;
using Newtonsoft.Json;
using Ninject;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Models;

namespace Example
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			var configsDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "uc-example-" + Guid.NewGuid())).FullName;
			File.Copy(args[0], Path.Combine(configsDirectory, "ixtano.json"));
			// The host must exist before the plug-in, because its constructor sets
			// Resto.Front.Api.PluginContext, which the plug-in reads for its configs directory.
			var host = new FrontHost(configsDirectory);

			using (new UniversalCommunicatorFrontPlugin())
			{
				// Opening twice shows both outcomes: OpenZReport succeeds only while the shift is
				// closed, and the shift test expects a failure message on the second event.
				host.SessionOpening.OnNext((null, null));
				host.SessionOpening.OnNext((null, null));
				host.Buttons["UC: Синхронизация данных Ixtano EPOS"]((null, null));

				// The menu needs at least three products, since menu[0] to menu[2] are read below.
				var menu = ServiceProvider.Container.Get<IMenuItemsClient>().GetMenuItems();
				var cash = new PaymentType { Name = "Наличные", Kind = PaymentTypeKind.Cash };
				host.PaymentTypes.Add(cash);
				// The cash payment of 104000 equals the result sums 81000 + 15000 + 8000; the
				// first item's cost of 90000 against 81000 leaves a 9000 discount.
				IOrder order = new Order
				{
					Items = new IOrderRootItem[]
					{
						new OrderProductItem
						{
							Product = new Product { Id = menu[0].Id, Name = "Плов" }, Amount = 2, Cost = 90000, ResultSum = 81000, TaxPercent = 12,
							AssignedModifiers = new IOrderItem[] { new OrderItem { Product = new Product { Id = menu[1].Id, Name = "Салат" }, Amount = 1, Cost = 15000, ResultSum = 15000, TaxPercent = 12 } },
						},
						new OrderProductItem { Product = new Product { Id = menu[2].Id, Name = "Чай" }, Amount = 1, Cost = 8000, ResultSum = 8000 },
					},
					Payments = new IPaymentItem[] { new PaymentItem { Type = cash, Sum = 104000 } },
				};
				host.Orders.Add(order);

				// The order is passed by ref, so the converter may replace it; order.Id below
				// reads whatever it leaves.
				Console.WriteLine(JsonConvert.SerializeObject(ServiceProvider.Container.Get<IOrderConverter>().GetSaleRequest(ref order), Formatting.Indented));

				var fiscalData = ServiceProvider.Container.Get<IFiscalDataService>();
				var response = new SaleResponseInfo { ReceiptSeq = "1", FiscalSign = "401234567890" };
				fiscalData.AddFiscalInfo(new SendExternalData { Order = order.Id, Key = "UniversalCommunicator", ExternalData = JsonConvert.SerializeObject(response) });
				Console.WriteLine(JsonConvert.SerializeObject(fiscalData.GetFiscalInfo(order.Id)));

				host.SessionClosing.OnNext((null, null));
				host.Messages.ForEach(Console.WriteLine);
			}
		}
	}
}
