/*
 * True only when some window has today's weekday and holds the current local time, with both ends
 * included; a null or empty list gives false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.Ixtano.Models;

namespace UniversalCommunicatorPlugin.App.Helpers
{
	internal static class IxtanoAcceptFiscalDayHelper
	{
		public static bool AcceptFiscalChequeToday(List<FiscalTimeDto> fiscalTimes)
		{
			var now = DateTime.Now;
			return fiscalTimes?.Any(q => q.DayOfWeek == now.DayOfWeek && q.Start <= now.TimeOfDay && now.TimeOfDay <= q.End) == true;
		}
	}
}
