/*
 * Carries one external-data entry for an order: the order id, the key and the text value.
 */
using System;

namespace UniversalCommunicatorPlugin.App.Models
{
	public sealed class SendExternalData
	{
		public Guid Order { get; set; }
		public string Key { get; set; }
		public string ExternalData { get; set; }
	}
}
