/*
 * Helpers for JSON and XML conversion, for rounding decimals into uint, and for the VAT held
 * inside a gross sum.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace UniversalCommunicatorPlugin.App.Extensions
{
	public static class ObjectExtensions
	{
		public static T JsonToObject<T>(this string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static T FromXml<T>(this string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		public static string ToXml<T>(this T value)
		{
			var result = new StringBuilder();
			using (var writer = XmlWriter.Create(result, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
			{
				new XmlSerializer(typeof(T)).Serialize(writer, value);
			}

			return result.ToString();
		}

		/// <summary>
		/// Rounds half away from zero, then parses the invariant text, so 2.5 gives 3; negatives
		/// and values over uint.MaxValue give 0, so -2 gives 0.
		/// </summary>
		public static uint TryToUInt32Parse(this decimal value)
		{
			return uint.TryParse(Math.Round(value, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture), out var result) ? result : 0;
		}

		public static uint TryToUInt32Parse(this decimal? value)
		{
			return (value ?? 0).TryToUInt32Parse();
		}

		public static long GetVatSum(this decimal amount, decimal? vatPercent)
		{
			var percent = vatPercent ?? 0;
			// Takes the VAT out of a gross sum: 18000 at 12% gives 18000 × 12 / 112 = 1928.57,
			// rounded to 1929; a null percent gives 0.
			return (long)Math.Round(amount * percent / (100 + percent), MidpointRounding.AwayFromZero);
		}
	}
}
