/*
 * Contract for storing fiscal data sent for an order and reading it back by order id.
 */
using System;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Models;

namespace UniversalCommunicatorPlugin.App.Helpers
{
	public interface IFiscalDataService
	{
		void AddFiscalInfo(SendExternalData info);
		SaleResponseInfo GetFiscalInfo(Guid orderId);
	}
}
