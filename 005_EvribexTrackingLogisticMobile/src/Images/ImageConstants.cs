/*
 * Holds the app's image names as compile-time string constants, grouped by screen: main menu, GPS
 * status, packaging unit types, the auto-complete control, the scan page, the footer sync state,
 * the about page, dynamic-property navigation tabs and result marks. Every name starts with the
 * Evribex.Tracking.Logistic.Mobile.Images prefix followed by dotted folder and file segments; the
 * class holds no state or logic.
 */
namespace Evribex.Tracking.Logistic.Mobile.Images
{
	/// <summary>
	/// Being const, each value is copied into the compiled code of every referencing assembly, so
	/// after renaming an image the string here must change and those callers be rebuilt; a stale
	/// build keeps the old name.
	/// </summary>
	public class ImageConstants
	{
		// Main Menu page images
		public const string MenuDispatch = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Dispatch.png";
		/// <summary>
		/// Several menu constants differ from their file names, so search by the string, not the
		/// constant name, when replacing an image.
		/// </summary>
		public const string MenuDispatchTransport = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Dispatch_Transport.png";
		public const string MenuDispatchPostal = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Dispatch_Postal.png";
		public const string MenuCommissioning = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Commissioning.png";
		public const string MenuArrival = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Arrival.png";
		public const string MenuInventory = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Inventory.png";
		public const string MenuOpen = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Open.png";
		public const string MenuReturn = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Return.png";
		public const string MenuDestruction = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Destruction.png";
		public const string MenuAggregate = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Aggregate.png";
		public const string MenuDisaggregate = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Disaggregate.png";
		/// <summary>
		/// Points to the same Disaggregate.png as MenuDisaggregate, so both menu entries show one
		/// image and replacing that file changes both.
		/// </summary>
		public const string MenuPartialDisaggregate = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Disaggregate.png";
		public const string MenuLabelPrint = "Evribex.Tracking.Logistic.Mobile.Images.Menu.LabelPrint.png";
		public const string MenuSynchronize = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Synchronize.png";
		public const string MenuSettings = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Settings.png";
		public const string MenuImport = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Import.png";
		public const string MenuPalletRework = "Evribex.Tracking.Logistic.Mobile.Images.Menu.PalletRework.png";
		public const string MenuFinishedGoods = "Evribex.Tracking.Logistic.Mobile.Images.Menu.FinishedGoods.png";
		
		public const string MenuGeneric = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Generic.png";

		public const string MenuReturnEditReDispatch = "Evribex.Tracking.Logistic.Mobile.Images.Menu.ReturnEditReDispatch.png";

		public const string MenuScan = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Scan.png";

		public const string MenuAbout = "Evribex.Tracking.Logistic.Mobile.Images.Menu.About.png";

		public const string MenuEventList = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Events.png";

		public const string MenuLogout = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Logout.png";

		public const string MenuDocuments = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Documents.png";

		public const string MenuDeliveryNote = "Evribex.Tracking.Logistic.Mobile.Images.Menu.DeliveryNote.png";

		public const string MenuInvoice = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Invoice.png";

		public const string MenuPaymentReceipt = "Evribex.Tracking.Logistic.Mobile.Images.Menu.PaymentReceipt.png";

		public const string MenuDirectSaleTrip = "Evribex.Tracking.Logistic.Mobile.Images.Menu.DirectSaleTrip.png";

		public const string MenuDirectSale = "Evribex.Tracking.Logistic.Mobile.Images.Menu.DirectSale.png";

		/// <summary>
		/// The constant says Trip but the file is VendingMachine.png, unlike the direct-sale pair
		/// where DirectSaleTrip.png and DirectSale.png are distinct files.
		/// </summary>
		public const string MenuVendingMachineTrip = "Evribex.Tracking.Logistic.Mobile.Images.Menu.VendingMachine.png";

		public const string MenuTransloading = "Evribex.Tracking.Logistic.Mobile.Images.Menu.Transloading.png";

		/// <summary>
		/// Loads ReprintLabel.png, not a file named after master cases.
		/// </summary>
		public const string MenuReprintMasterCase = "Evribex.Tracking.Logistic.Mobile.Images.Menu.ReprintLabel.png";

		// GPS images
		public const string GpsStatusBlueImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorBlue.png";
		/// <summary>
		/// The four GPS indicators differ only in the colour word of the file name, following a
		/// GpsIndicator&lt;Colour&gt;.png pattern.
		/// </summary>
		public const string GpsStatusRedImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorRed.png";
		public const string GpsStatusGreenImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorGreen.png";
		public const string GpsStatusWhiteImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorWhite.png";

		// Unit Type Image
		public const string UnitType = "Evribex.Tracking.Logistic.Mobile.Images.Packaging.{0}.png";
		/// <summary>
		/// UnitType is a string.Format pattern: string.Format(UnitType, "Pallet") gives
		/// "...Packaging.Pallet.png". This constant is the fixed name for Unknown, identical to
		/// formatting UnitType with "Unknown".
		/// </summary>
		public const string UnitTypeUnknown = "Evribex.Tracking.Logistic.Mobile.Images.Packaging.Unknown.png";

		// AutoComplete Control
		public const string AutoCompleteArrowDown = "Evribex.Tracking.Logistic.Mobile.Images.AutoCompleteControl.ArrowDown.png";
		/// <summary>
		/// The auto-complete icons have their own AutoCompleteControl segment; the Mat prefix on
		/// three file names is part of the name and must be kept.
		/// </summary>
		public const string AutoCompleteArrowUp = "Evribex.Tracking.Logistic.Mobile.Images.AutoCompleteControl.ArrowUp.png";
		public const string AutoCompleteMagnifyingGlass = "Evribex.Tracking.Logistic.Mobile.Images.AutoCompleteControl.MagnifyingGlass.png";
		public const string AutoComplete3DotsH = "Evribex.Tracking.Logistic.Mobile.Images.AutoCompleteControl.Mat3DotsH.png";
		public const string AutoComplete3DotsV = "Evribex.Tracking.Logistic.Mobile.Images.AutoCompleteControl.Mat3DotsV.png";
		public const string AutoCompleteClose = "Evribex.Tracking.Logistic.Mobile.Images.AutoCompleteControl.MatClose.png";
		public const string AutoCompleteScan = "Evribex.Tracking.Logistic.Mobile.Images.AutoCompleteControl.Scan.png";

		// Scan Page
		public const string ScanImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.ScanButton.png";
		/// <summary>
		/// Scan-page buttons share the Misc segment with GPS, footer and other general icons;
		/// ScanImage (ScanButton.png) and ScanIconImage (Scan.png) are different files.
		/// </summary>
		public const string RfidImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.RfidButton.png";
		public const string ContinuousOnImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.ContinuousOn.png";
		public const string ContinuousOffImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.ContinuousOff.png";
		public const string CloseImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.Close.png";
		public const string CheckImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.CheckTick.png";
		public const string KeyboardImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.Keyboard.png";
		public const string DeleteImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.Delete.png";
		public const string ScanIconImage = "Evribex.Tracking.Logistic.Mobile.Images.Misc.Scan.png";

		// Footer Images
		public const string FooterSyncDisconnected = "Evribex.Tracking.Logistic.Mobile.Images.Misc.SyncDisconnected.png";
		/// <summary>
		/// Sync.png, Sync.Failed.png and Sync.Ok.png are three separate names differing only after
		/// the Sync segment; FooterSyncDisconnected uses its own SyncDisconnected.png.
		/// </summary>
		public const string FooterSyncIcon = "Evribex.Tracking.Logistic.Mobile.Images.Misc.Sync.png";
		public const string FooterSyncFailedIcon = "Evribex.Tracking.Logistic.Mobile.Images.Misc.Sync.Failed.png";
		public const string FooterSyncOkIcon = "Evribex.Tracking.Logistic.Mobile.Images.Misc.Sync.Ok.png";

		/// <summary>
		/// The about-page icon and logo sit under a dedicated About segment.
		/// </summary>
		public const string AboutIcon = "Evribex.Tracking.Logistic.Mobile.Images.About.Icon.png";
		public const string AboutLogo = "Evribex.Tracking.Logistic.Mobile.Images.About.Logo.png";

		// Navigation tabs for DynamicProperties
		public const string NavCompleteNotSelected = "Evribex.Tracking.Logistic.Mobile.Images.DynamicProperties.NavCompleteNotSelected.png";
		/// <summary>
		/// The tab images cover the four combinations of complete/incomplete and selected/not
		/// selected, one file each.
		/// </summary>
		public const string NavIncompleteNotSelected = "Evribex.Tracking.Logistic.Mobile.Images.DynamicProperties.NavIncompleteNotSelected.png";
		public const string NavCompleteSelected = "Evribex.Tracking.Logistic.Mobile.Images.DynamicProperties.NavCompleteSelected.png";
		public const string NavIncompleteSelected = "Evribex.Tracking.Logistic.Mobile.Images.DynamicProperties.NavIncompleteSelected.png";
		/// <summary>
		/// A separate marker for read-only dynamic properties, outside the four tab states.
		/// </summary>
		public const string DynamicPropertyReadOnly = "Evribex.Tracking.Logistic.Mobile.Images.DynamicProperties.ReadOnly.png";

		/// <summary>
		/// Result marks come in three variants per outcome, plain, White and BG, each a distinct
		/// file for check and cross.
		/// </summary>
		public const string ResultCheck = "Evribex.Tracking.Logistic.Mobile.Images.Result.Check.png";
		public const string ResultCross = "Evribex.Tracking.Logistic.Mobile.Images.Result.Cross.png";
		public const string ResultCheckWhite = "Evribex.Tracking.Logistic.Mobile.Images.Result.CheckWhite.png";
		public const string ResultCrossWhite = "Evribex.Tracking.Logistic.Mobile.Images.Result.CrossWhite.png";
		public const string ResultCheckBG = "Evribex.Tracking.Logistic.Mobile.Images.Result.CheckBG.png";
		public const string ResultCrossBG = "Evribex.Tracking.Logistic.Mobile.Images.Result.CrossBG.png";

	}
}
