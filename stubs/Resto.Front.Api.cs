// Stand-in for Resto.Front.Api, the API of iikoFront (the host program, not to be had here): the API types that the
// plug-in uses, PluginContext through which the host hands over its services, and a plain in-memory host.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.UI
{
	public interface IViewManager
	{
	}
}

namespace Resto.Front.Api.Editors.Stubs
{
	public interface IOrderStub
	{
		Guid Id { get; }
	}
}

namespace Resto.Front.Api.Editors
{
	public interface IEditSession
	{
		void AddOrderExternalData(string key, string value, bool isPublic, IOrderStub order);
		void SubmitChanges();
	}
}

namespace Resto.Front.Api.Data.Organization
{
	public enum OrderServiceTypes
	{
		Common,
		DeliveryByCourier,
		DeliveryByClient,
	}
}

namespace Resto.Front.Api.Data.Payments
{
	public enum PaymentTypeKind
	{
		Cash,
		Card,
	}

	public interface IPaymentType
	{
		string Name { get; }
		PaymentTypeKind Kind { get; }
	}

	public interface IPaymentItem
	{
		IPaymentType Type { get; }
		decimal Sum { get; }
	}

	public sealed class PaymentType : IPaymentType
	{
		public string Name { get; set; }
		public PaymentTypeKind Kind { get; set; }
	}

	public sealed class PaymentItem : IPaymentItem
	{
		public IPaymentType Type { get; set; }
		public decimal Sum { get; set; }
	}
}

namespace Resto.Front.Api.Data.Orders
{
	public interface IProduct
	{
		Guid Id { get; }
		string Name { get; }
	}

	public interface IOrderItem
	{
		IProduct Product { get; }
		decimal Amount { get; }
		decimal Cost { get; }
		decimal ResultSum { get; }
		decimal? TaxPercent { get; }
	}

	public interface IOrderRootItem
	{
	}

	public interface IOrderProductItem : IOrderRootItem, IOrderItem
	{
		IReadOnlyList<IOrderItem> AssignedModifiers { get; }
	}

	public interface IOrderCompoundItem : IOrderRootItem
	{
		decimal Amount { get; }
		IOrderItem PrimaryComponent { get; }
		IOrderItem SecondaryComponent { get; }
		IReadOnlyList<IOrderItem> CommonModifiers { get; }
	}

	public interface IOrderType
	{
		OrderServiceTypes OrderServiceType { get; }
	}

	public interface IOrder : IOrderStub
	{
		IReadOnlyList<IOrderRootItem> Items { get; }
		IReadOnlyList<IPaymentItem> Payments { get; }
	}

	public interface IDeliveryOrder : IOrder
	{
		string OriginName { get; }
		IOrderType OrderType { get; }
	}

	public sealed class Product : IProduct
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}

	public class OrderItem : IOrderItem
	{
		public IProduct Product { get; set; }
		public decimal Amount { get; set; }
		public decimal Cost { get; set; }
		public decimal ResultSum { get; set; }
		public decimal? TaxPercent { get; set; }
	}

	public sealed class OrderProductItem : OrderItem, IOrderProductItem
	{
		public IReadOnlyList<IOrderItem> AssignedModifiers { get; set; } = new IOrderItem[0];
	}

	public sealed class OrderCompoundItem : IOrderCompoundItem
	{
		public decimal Amount { get; set; }
		public IOrderItem PrimaryComponent { get; set; }
		public IOrderItem SecondaryComponent { get; set; }
		public IReadOnlyList<IOrderItem> CommonModifiers { get; set; } = new IOrderItem[0];
	}

	public sealed class OrderType : IOrderType
	{
		public OrderServiceTypes OrderServiceType { get; set; }
	}

	public class Order : IOrder
	{
		public Guid Id { get; } = Guid.NewGuid();
		public IReadOnlyList<IOrderRootItem> Items { get; set; } = new IOrderRootItem[0];
		public IReadOnlyList<IPaymentItem> Payments { get; set; } = new IPaymentItem[0];
	}

	public sealed class DeliveryOrder : Order, IDeliveryOrder
	{
		public string OriginName { get; set; }
		public IOrderType OrderType { get; set; }
	}
}

namespace Resto.Front.Api
{
	public interface IReceiptPrinter
	{
	}

	public interface IFrontPlugin : IDisposable
	{
	}

	public interface IOperationService
	{
		IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback);
		void AddNotificationMessage(string message, TimeSpan duration);
		void AddNotificationMessage(string message, string source, TimeSpan duration);
		void AddErrorMessage(string message, TimeSpan duration);
		void AddErrorMessage(string message, string source, TimeSpan duration);
		IOrder GetOrderById(Guid orderId);
		IEditSession CreateEditSession();
		string TryGetOrderExternalDataByKey(IOrder order, string key);
		IEnumerable<IPaymentType> GetPaymentTypes();
	}

	public interface INotificationService
	{
		IObservable<(IReceiptPrinter, IViewManager)> CafeSessionOpening { get; }
		IObservable<(IReceiptPrinter, IViewManager)> CafeSessionClosing { get; }
	}

	public interface IIntegrationService
	{
		string GetConfigsDirectoryPath();
	}

	/// <summary>
	/// These are null until a FrontHost is built, whereas the real host fills them in before it
	/// creates the plug-in.
	/// </summary>
	public static class PluginContext
	{
		public static IOperationService Operations { get; set; }
		public static INotificationService Notifications { get; set; }
		public static IIntegrationService IntegrationService { get; set; }
	}

	public sealed class FrontHost : IOperationService, INotificationService, IIntegrationService
	{
		private readonly string _configsDirectory;

		public readonly Subject<(IReceiptPrinter, IViewManager)> SessionOpening = new Subject<(IReceiptPrinter, IViewManager)>();
		public readonly Subject<(IReceiptPrinter, IViewManager)> SessionClosing = new Subject<(IReceiptPrinter, IViewManager)>();
		public readonly Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> Buttons = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();
		public readonly List<string> Messages = new List<string>();
		public readonly List<IOrder> Orders = new List<IOrder>();
		public readonly List<IPaymentType> PaymentTypes = new List<IPaymentType>();
		public readonly ConcurrentDictionary<(Guid, string), string> ExternalData = new ConcurrentDictionary<(Guid, string), string>();

		public FrontHost(string configsDirectory)
		{
			_configsDirectory = configsDirectory;
			PluginContext.Operations = this;
			PluginContext.Notifications = this;
			PluginContext.IntegrationService = this;
		}

		public IObservable<(IReceiptPrinter, IViewManager)> CafeSessionOpening => SessionOpening;
		public IObservable<(IReceiptPrinter, IViewManager)> CafeSessionClosing => SessionClosing;

		public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback)
		{
			Buttons.Add(caption, callback);
			return Disposable.Create(() => Buttons.Remove(caption));
		}

		/// <summary>
		/// Source and duration are ignored in this stub, and messages only land in Messages,
		/// whereas the real host shows them on screen.
		/// </summary>
		public void AddNotificationMessage(string message, TimeSpan duration) => Messages.Add(message);
		public void AddNotificationMessage(string message, string source, TimeSpan duration) => Messages.Add(message);
		public void AddErrorMessage(string message, TimeSpan duration) => Messages.Add(message);
		public void AddErrorMessage(string message, string source, TimeSpan duration) => Messages.Add(message);
		public IOrder GetOrderById(Guid orderId) => Orders.FirstOrDefault(q => q.Id == orderId);
		public IEditSession CreateEditSession() => new EditSession(this);
		public string TryGetOrderExternalDataByKey(IOrder order, string key) => ExternalData.TryGetValue((order.Id, key), out var value) ? value : null;
		public IEnumerable<IPaymentType> GetPaymentTypes() => PaymentTypes;
		public string GetConfigsDirectoryPath() => _configsDirectory;

		private sealed class EditSession : IEditSession
		{
			private readonly FrontHost _host;
			private readonly List<Action> _changes = new List<Action>();

			public EditSession(FrontHost host)
			{
				_host = host;
			}

			public void AddOrderExternalData(string key, string value, bool isPublic, IOrderStub order) => _changes.Add(() => _host.ExternalData[(order.Id, key)] = value);
			public void SubmitChanges() => _changes.ForEach(q => q());
		}
	}
}
