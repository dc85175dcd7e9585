/*
 * Contract that turns a front order into a sale request for the fiscal module.
 */
using Resto.Front.Api.Data.Orders;
using UniversalCommunicatorClientLibrary.Models;

namespace UniversalCommunicatorPlugin.App.Helpers
{
	public interface IOrderConverter
	{
		SaleRequest GetSaleRequest(ref IOrder order, bool isForce = false);
	}
}
