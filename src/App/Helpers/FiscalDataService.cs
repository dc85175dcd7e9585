/*
 * Holds fiscal results keyed by order id and writes each one into its order as external data from
 * a background loop. AddFiscalInfo puts entries into a DynamicData SourceCache. The loop started
 * in the constructor retries every pending entry every ten seconds and removes an entry only after
 * the edit session submits, so failures stay queued for the next pass. GetFiscalInfo reads a
 * pending entry first and falls back to the order's stored external data. Dispose cancels the
 * token, which ends the loop after its current pass.
 */
using LazyCache;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Clients.Ixtano.Interfaces;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Models;
using DynamicData;
using Resto.Front.Api.Editors.Stubs;

namespace UniversalCommunicatorPlugin.App.Helpers
{
	internal sealed class FiscalDataService : IFiscalDataService, IDisposable
	{
		private bool disposedValue;

		private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
		/// <summary>
		/// Keyed by Order, so a second AddFiscalInfo for the same order replaces the pending entry
		/// instead of queuing two.
		/// </summary>
		private readonly SourceCache<SendExternalData, Guid> _saleResponseCache =
			new SourceCache<SendExternalData, Guid>(x => x.Order);

		public FiscalDataService()
		{
			Task.Run(() => AddedInfoToOrder(_tokenSource.Token), _tokenSource.Token);
		}

		private async Task AddedInfoToOrder(CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				foreach (var externalData in _saleResponseCache.Items)
				{
					try
					{
						// A missing order throws into the catch below, which logs the failure and
						// keeps the entry for the next pass.
						var order = PluginContext.Operations.GetOrderById(externalData.Order) ??
							throw new ArgumentNullException("order", $"Не удалсь найти запрашиваемы заказ");

						var editSession = PluginContext.Operations.CreateEditSession();

						editSession.AddOrderExternalData(externalData.Key, externalData.ExternalData, false, order);
						editSession.SubmitChanges();

						_saleResponseCache.Remove(externalData);
					}
					catch (Exception e)
					{
						PluginContext.Logger.Information(e, "При попытки записи данных фискализации произошел сбой: {0}", e.Message);
					}
				}

				// Sleeps on the pool thread. Cancellation is only seen at the loop check, so
				// stopping can take up to ten seconds plus the current pass.
				Thread.Sleep(TimeSpan.FromSeconds(10));
			}
		}

		public void AddFiscalInfo(SendExternalData info)
		{
			_saleResponseCache.AddOrUpdate(info);
		}

		public SaleResponseInfo GetFiscalInfo(Guid orderId)
		{
			try
			{
				var result = _saleResponseCache.Items
					?.FirstOrDefault(q => q.Order == orderId);

				if (result != null)
					return result.ExternalData.JsonToObject<SaleResponseInfo>();

				var order = PluginContext.Operations.GetOrderById(orderId) ?? 
					throw new ArgumentNullException(nameof(orderId), $"Не удалось найти запрашиваемый заказ с id - {orderId}");

				// Falls back to data already written to the order under this key; the result is
				// null when nothing is stored.
				var data = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "UniversalCommunicator");

				return data?.JsonToObject<SaleResponseInfo>();
			}
			catch (ArgumentNullException e)
			{
				PluginContext.Logger.Error(e, "При запросе данных фискализация для заказа произошел сбой {0}", e.Message);
			}
			catch (Exception e)
			{
				PluginContext.Logger.Error(e, "При запросе данных фискализация для заказа произошел не предвиденный сбой {0}", e.Message);
			}

			return null;
		}

		private void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					_tokenSource.Cancel();
				}

				disposedValue = true;
			}
		}

		~FiscalDataService()
		{
			// Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
			Dispose(disposing: false);
		}

		public void Dispose()
		{
			// Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
