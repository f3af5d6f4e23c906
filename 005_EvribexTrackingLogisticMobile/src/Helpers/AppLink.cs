/*
 * Reports a scan outcome to a calling app by opening its callback URI; returns false only when
 * building or launching that URI throws.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Serilog;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
	public static class AppLink
	{
		public static async Task<bool> SendApplicationFeedback(string appLinkCallback, ScanModes mode, string documentNumber, bool success)
		{
			if (string.IsNullOrWhiteSpace(appLinkCallback))
			{
				return true;
			}

			try
			{
				int succ = success ? 1 : 0;
				await Launcher.OpenAsync(new Uri(string.Format("{0}?op={1}&dn={2}&success={3}", appLinkCallback, mode, documentNumber, succ)));
			}
			catch (Exception ex)
			{
				Log.Logger.Warning(ex, "SendApplicationFeedback failed!");
				return false;
			}
			return true;
		}
	}
}
