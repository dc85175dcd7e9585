/*
 * Builds a SaleRequest for a fiscal receipt from a front order, with money in hundredths and
 * quantities in thousandths. GetSaleRequest first rejects orders that must not be fiscalized: a
 * delivery from a source listed in the config, an order with no payments, a payment type whose
 * name contains an asterisk, or a card payment outside the organization's allowed hours unless
 * forced. It then flattens each item and its modifiers into sale items using the menu client. Next
 * it derives card and cash totals and throws if they do not match item prices less discounts and
 * other. Every rejection is an ArgumentException that the caller must handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniversalCommunicatorClientLibrary.Models;
using LazyCache;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Clients.Ixtano.Interfaces;
using Clients.Ixtano.Models;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorClientLibrary.Interfaces;

namespace UniversalCommunicatorPlugin.App.Helpers
{
	internal sealed class OrderConverter : IOrderConverter
	{
		private readonly IMenuItemsClient _menu;
		private readonly IOrganizationClient _organization;
		private readonly IIxtanoConfig _ixtanoConfig;
		private readonly IUniversalCommutatorConfig _universalCommutatorConfig;
		private readonly IAppCache _cache;
		private readonly IOperationService _operationService;

		public OrderConverter(
			IMenuItemsClient menu,
			IOperationService operationService,
			IOrganizationClient organization,
			IIxtanoConfig ixtanoConfig,
			IAppCache cache,
			IUniversalCommutatorConfig universalCommutatorConfig)
		{
			_menu = menu;
			_organization = organization;
			_ixtanoConfig = ixtanoConfig;
			_universalCommutatorConfig = universalCommutatorConfig;
			_cache = cache;
			_operationService = operationService;
		}

		public SaleRequest GetSaleRequest(ref IOrder order, bool isForce = false)
		{
			var organization = _organization.GetOrganization(_ixtanoConfig.TerminalId) ??
				throw new ArgumentException($"Для теминала {_ixtanoConfig.TerminalId} не удалось получить данные по организации из сервиса Mineren");

			if (order is IDeliveryOrder deliveryOrder)
			{
				// The config is cached for ten minutes under its own key. NotFiscalSource is a
				// semicolon-separated list matched against the origin name ignoring case; for
				// example, "a;b" rejects origin "B".
				var notFiscalSource = PluginContext.AppCache.GetOrAdd("UniversalCommutatorConfig", UniversalCommunicatorConfigHelper.Load, TimeSpan.FromMinutes(10))
						.NotFiscalSource.Split(';');

				if (notFiscalSource.Contains(deliveryOrder.OriginName, StringComparer.OrdinalIgnoreCase))
					throw new ArgumentException("Заказ поступил не из фискализируемого источника");
			}

			if (order.Payments.Count == 0)
			{
				throw new ArgumentException("К заказу не был добавлен ни один из типов оплаты");
			}

			// Payment type names containing the sign are looked up once and cached for 30 minutes,
			// so renamed types take effect only after the cache expires.
			if (IsSignedFiscalPaymentType(order.Payments, "*"))
			{
				throw new ArgumentException("Заказ не был фискализирован", "TimeException");
			}
			
			// The time window is checked only when a card payment is present, and isForce skips
			// the check.
			if (order.Payments.Any(x => x.Type.Kind == Resto.Front.Api.Data.Payments.PaymentTypeKind.Card) && !isForce && !CheckAvailableTime(ref order, ref organization))
			{
				throw new ArgumentException("Заказ не был фискализирован", "TimeException");
			}

			var result = new SaleRequest
			{
				CompanyInn = organization.Inn,
				CompanyName = organization.Name,
				CompanyAddress =organization.Address,

				SaleParams = new SaleParams(),
			};

			result.SaleParams.Items = new List<SaleItem>();

			foreach (var rootItem in order.Items)
			{
				// Items whose converted price is 0 are dropped before any totals are computed, so
				// they never reach the receipt.
				result.SaleParams.Items.AddRange(GetSaleItem(in rootItem).Where(q => q.Price > 0));
			}

			// The card sum is converted to hundredths; for example, 12.34 becomes 1234.
			var receivedCard = (order.Payments.Where(x => x.Type.Kind == Resto.Front.Api.Data.Payments.PaymentTypeKind.Card)
				.Sum(x => x.Sum) * 100).TryToUInt32Parse();

			var orderAmount = result.SaleParams.Items.Sum(q => q.Price);
			var discount = result.SaleParams.Items.Sum(q => q.Discount);
			var other = result.SaleParams.Items.Sum(q => q.Other);

			result.SaleParams.ReceivedCard = receivedCard;
			// Cash is whatever remains after card. With price 1500, discount 100, other 0 and card
			// 1000, cash is 400.
			result.SaleParams.ReceivedCash = orderAmount - (discount + other) - receivedCard;

			// A negative discount is folded into the price and then zeroed. Both values move by
			// the same amount, so price minus discount is unchanged.
			foreach (var item in result.SaleParams.Items.Where(q => q.Discount < 0))
			{
				item.Price -= item.Discount;
				item.Discount = 0;
			}

			var paymentSum = result.SaleParams.ReceivedCash + result.SaleParams.ReceivedCard;
			var itemsSum = result.SaleParams.Items.Sum(q => q.Price) - result.SaleParams.Items.Sum(q => q.Discount) - result.SaleParams.Items.Sum(q => q.Other);

			// Both sides are recomputed after the fold, and any mismatch rejects the whole
			// receipt.
			if (paymentSum != itemsSum)
			{
				throw new ArgumentException("Типы оплат должны полностью покрывать стоимость заказа", "Чек");
			}

			return result;
		}

		private Clients.Ixtano.Models.ProductDto GetProduct(Guid productId)
		{
			return _menu.GetProduct(productId);
		}

		private bool IsSignedFiscalPaymentType(IReadOnlyList<Resto.Front.Api.Data.Payments.IPaymentItem> paymentItems, string sign)
		{
			var signedFiscalPaymentTypes = _cache.GetOrAdd("paymentTypes",
				() => _operationService.GetPaymentTypes()
					.Where(q => q.Name.Contains(sign))
					.Select(s => s.Name)
					.ToList(),
				DateTimeOffset.Now.AddMinutes(30));

			return paymentItems.Any(q => signedFiscalPaymentTypes.Contains(q.Type.Name));
		}

		private SaleItem GetSaleItem(
			string name,
			decimal amount,
			string barcode,
			string ikpu,
			decimal fullPrice,
			decimal resultPrice,
			decimal? vatPercent)
		{
			// For example, 1.5 units at a full price of 2.00 and a result of 1.80 give Amount
			// 1500, Price 200 and Discount 20. VAT is computed from the result sum, not from the
			// full price.
			return new SaleItem
			{
				Amount = (amount * 1000).TryToUInt32Parse(),
				Barcode = barcode,
				Name = name,
				Price = (fullPrice * 100).TryToUInt32Parse(),
				VatPercent = vatPercent.TryToUInt32Parse(),
				ClassCode = ikpu,
				Discount = ((fullPrice - resultPrice) * 100).TryToUInt32Parse(),
				Vat = (resultPrice * 100).GetVatSum(vatPercent),
			};
		}

		/// <summary>
		/// A product yields one line plus one line per assigned modifier. A compound item yields
		/// one line per present component, both at the compound's amount, plus its common
		/// modifiers. Any other item kind yields nothing. A product missing from the menu client
		/// throws and aborts the whole request.
		/// </summary>
		private IEnumerable<SaleItem> GetSaleItem(in IOrderRootItem rootItem)
		{
			if (rootItem is IOrderProductItem productItem)
			{
				var result = new List<SaleItem>();

				var menuItem = GetProduct(productItem.Product.Id)
					?? throw new ArgumentNullException("Позиция", "Не удалось получить данные для " + productItem.Product.Name + " из сервиса Mineren");

				result.Add(GetSaleItem(productItem.Product.Name, productItem.Amount, menuItem.PackageCode, menuItem.Ikpu, productItem.Cost, productItem.ResultSum, productItem.TaxPercent));

				if (productItem.AssignedModifiers.Any())
				{
					// AddRange enumerates the lambda right away, so a missing modifier product
					// throws here rather than later.
					result.AddRange(productItem.AssignedModifiers.Select(item =>
						{
							menuItem = GetProduct(item.Product.Id)
								?? throw new ArgumentNullException("Позиция", "Не удалось получить данные для " + item.Product.Name + " из сервиса Mineren");

							return GetSaleItem(item.Product.Name, item.Amount, menuItem.PackageCode, menuItem.Ikpu, item.Cost, item.ResultSum, item.TaxPercent);
						}));
				}

				return result;
			}
			else if (rootItem is IOrderCompoundItem compoundItem)
			{
				var result = new List<SaleItem>();

				if (compoundItem.PrimaryComponent != null)
				{
					var menuItem = GetProduct(compoundItem.PrimaryComponent.Product.Id)
						?? throw new ArgumentNullException("Позиция", "Не удалось получить данные для " + compoundItem.PrimaryComponent.Product.Name + " из сервиса Mineren");

					result.Add(GetSaleItem(compoundItem.PrimaryComponent.Product.Name, compoundItem.Amount, menuItem.PackageCode, menuItem.Ikpu, compoundItem.PrimaryComponent.Cost, compoundItem.PrimaryComponent.ResultSum, compoundItem.PrimaryComponent.TaxPercent));
				}

				if (compoundItem.SecondaryComponent != null)
				{
					var menuItem = GetProduct(compoundItem.SecondaryComponent.Product.Id)
						?? throw new ArgumentNullException("Позиция", "Не удалось получить данные для " + compoundItem.SecondaryComponent.Product.Name + " из сервиса Mineren");

					result.Add(GetSaleItem(compoundItem.SecondaryComponent.Product.Name, compoundItem.Amount, menuItem.PackageCode, menuItem.Ikpu, compoundItem.SecondaryComponent.Cost, compoundItem.SecondaryComponent.ResultSum, compoundItem.SecondaryComponent.TaxPercent));
				}

				if (compoundItem.CommonModifiers.Count > 0)
				{
					result.AddRange(compoundItem.CommonModifiers.Select(item =>
						{
							var menuItem = GetProduct(item.Product.Id)
								?? throw new ArgumentNullException("Позиция", "Не удалось получить данные для " + item.Product.Name + " из сервиса Mineren");

							return GetSaleItem(item.Product.Name, item.Amount, menuItem.PackageCode, menuItem.Ikpu, item.Cost, item.ResultSum, item.TaxPercent);
						}));
				}

				return result;
			}

			return Enumerable.Empty<SaleItem>();
		}

		/// <summary>
		/// Picks the allowed-time list by order kind: delivery orders of the by-client service type
		/// use pickup times, other deliveries use delivery times, and non-delivery orders use
		/// dine-in times. The helper then decides whether the current moment falls inside that
		/// list.
		/// </summary>
		private bool CheckAvailableTime(ref IOrder order, ref OrganizationDto organization)
		{
			if (order is IDeliveryOrder deliveryOrder)
			{
				if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryByClient)
				{
					return IxtanoAcceptFiscalDayHelper.AcceptFiscalChequeToday(organization.PickUpFiscalTimes);
				}

				return IxtanoAcceptFiscalDayHelper.AcceptFiscalChequeToday(organization.DeliveryFiscalTimes);
			}

			return IxtanoAcceptFiscalDayHelper.AcceptFiscalChequeToday(organization.DineInFiscalTimes);
		}
	}
}
