/*
 * Turns the result of an SSCC code request into a user message. An empty string means success;
 * anything else is localized error text built from resource strings. Each failure is logged as a
 * warning.
 */
using Evribex.Tracking.Logistic.Mobile.Properties;
using Serilog;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Transmissions {
	public class LabelPrinting {
		public string ErrorCode {
			get; set;
		}
		public bool IsSuccess {
			get; set;
		}

		public List<HSsccCode> Codes {
			get; set;
		}
	}

	public static class LabelPrintingExtensions {
		/// <summary>
		/// A null result gets the default error. During a sync process SsccManagementDisabled
		/// yields an empty string, so it reads like success even though the warning is still
		/// logged. InvalidNumberOfCodes and ExtensionDigitNotDefined omit the contact-administrator
		/// text. Unknown codes, including a null code, get the default error.
		/// </summary>
		public static string CheckLabelPrintingStatus(this LabelPrinting labelPrinting, bool isSyncProcess = false) {
			if (labelPrinting == null) {
				Log.Warning("LabelPrinting object is null An error occurred while requesting the SSCC codes.");
				return Resources.RequestSSCC_DefaultError + " " + Resources.RequestSSCC_ContactAdministrator;
			}

			if (labelPrinting.IsSuccess) {
				return string.Empty;
			}

			Log.Warning("LabelPrinting.IsSuccess is false The SSCC codes request is in error. ErrorCode: " + labelPrinting.ErrorCode);

			switch (labelPrinting.ErrorCode) {
				case "SsccManagementDisabled":
					return isSyncProcess ? string.Empty : Resources.RequestSSCC_SsccManagementDisabled + " " + Resources.RequestSSCC_ContactAdministrator;
				case "CompanyPrefixNotDefined":
					return Resources.RequestSSCC_DefaultError + " " + Resources.RequestSSCC_CompanyPrefixNotDefined + " " + Resources.RequestSSCC_ContactAdministrator;
				case "InvalidNumberOfCodes":
					return Resources.RequestSSCC_InvalidNumberOfCodes;
				case "ExtensionDigitNotDefined":
					return Resources.RequestSSCC_ExtensionDigitNotDefined;
				case "NoMoreRangeAvailable":
					return Resources.RequestSSCC_NoMoreRangeAvailable + " " + Resources.RequestSSCC_ContactAdministrator;
				case "DeviceUnauthorized":
					return Resources.RequestSSCC_DeviceUnauthorized + " " + Resources.RequestSSCC_ContactAdministrator;
				default:
					return Resources.RequestSSCC_DefaultError + " " + Resources.RequestSSCC_ContactAdministrator;
			}
		}
	}
}
