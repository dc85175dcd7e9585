// Stand-in for UniversalCommunicatorClientLibrary, the client of the fiscal module (a device, not to be had here):
// its models, its config, and a client that keeps the shift state.
using System.Collections.Generic;
using UniversalCommunicatorClientLibrary.Interfaces;

namespace UniversalCommunicatorClientLibrary.Interfaces
{
	public interface IUniversalCommutatorConfig
	{
		string NotFiscalSource { get; }
	}
}

namespace UniversalCommunicatorClientLibrary.Models
{
	public sealed class UniversalCommutatorConfig : IUniversalCommutatorConfig
	{
		public static UniversalCommutatorConfig Default => new UniversalCommutatorConfig { NotFiscalSource = "" };

		public string NotFiscalSource { get; set; }
	}

	public sealed class SaleRequest
	{
		public string CompanyInn { get; set; }
		public string CompanyName { get; set; }
		public string CompanyAddress { get; set; }
		public SaleParams SaleParams { get; set; }
	}

	public sealed class SaleParams
	{
		public List<SaleItem> Items { get; set; }
		public long ReceivedCash { get; set; }
		public long ReceivedCard { get; set; }
	}

	public sealed class SaleItem
	{
		public string Name { get; set; }
		public string Barcode { get; set; }
		public string ClassCode { get; set; }
		public uint Amount { get; set; }
		public long Price { get; set; }
		public long Discount { get; set; }
		public long Other { get; set; }
		public uint VatPercent { get; set; }
		public long Vat { get; set; }
	}

	public sealed class SaleResponseInfo
	{
		public string ReceiptSeq { get; set; }
		public string FiscalSign { get; set; }
	}
}

namespace UniversalCommunicatorClientLibrary
{
	public interface IUniversalCommunicatorClient
	{
		bool OpenZReport();
		bool CloseZReport();
	}

	public sealed class UniversalCommunicatorClient : IUniversalCommunicatorClient
	{
		private bool _isShiftOpen;

		public bool OpenZReport() => !_isShiftOpen && (_isShiftOpen = true);

		public bool CloseZReport() => _isShiftOpen && !(_isShiftOpen = false);
	}
}
