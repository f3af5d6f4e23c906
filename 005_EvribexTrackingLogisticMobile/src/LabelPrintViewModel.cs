/*
 * Runs the label printing page: it holds the chosen printer, template, legal mark, copy count and
 * code count, saves those choices to the Realm store, and prints labels in one of four modes
 * (SSCC, carton, case, pallet). The constructor begins a transaction on the cross-scan operation
 * context, and `ProcessPrintedCodes`, `DoFinish` or `DoBack` later commit it. `Initialize` must
 * run before printing, because it sets the mode that the template list, setting keys and print
 * dispatch depend on. `DoPrintLabel` sends the work to one mode-specific print method, which
 * builds label properties and passes them to the printer service. `ProcessPrintedCodes` then
 * settles the codes used: it consumes or releases reserved SSCC codes, removes printed carton
 * serial numbers from the in-memory set, or records the last case label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
namespace Evribex.Tracking.Logistic.Mobile
{
    using Acr.UserDialogs;
    using Evribex.Tracking.Logistic.Mobile.Application;
    using Evribex.Tracking.Logistic.Mobile.Enums;
    using Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer;
    using Evribex.Tracking.Logistic.Mobile.Helpers;
    using Evribex.Tracking.Logistic.Mobile.Model;
    using Evribex.Tracking.Logistic.Mobile.Printer;
    using Evribex.Tracking.Logistic.Mobile.Properties;
    using Evribex.Tracking.Logistic.Mobile.Synchronization;
    using Evribex.Tracking.Logistic.Mobile.UI;
    using Evribex.Tracking.Logistic.Mobile.ViewModels;

    public class LabelPrintViewModel : BasePageViewModel, IDisposable
    {
        /// <summary>
        /// Matches brace-delimited tags and captures the text inside them, so "{ABC}" yields group
        /// "ABC". Because of `[^}]+` a match stops at the first closing brace. The matches found in
        /// the selected template are handed to the label property generators.
        /// </summary>
        internal static readonly Regex regExp = new Regex(@"\{([^}]+)\}", RegexOptions.Compiled);
        /// <summary>
        /// Holds the transaction begun in the constructor until it is committed after printing, on
        /// finish or on going back.
        /// </summary>
        private readonly CrossScanOperationContext operationContext;
        /// <summary>
        /// Stays "0" until `Initialize` replaces it with the device's SSCC company prefix. It is
        /// used only when generating SSCC labels.
        /// </summary>
        private string _companyPrefix = "0";
        private IPrinter _selectedPrinter;
        // ReSharper disable once MemberCanBePrivate.Global
        public List<IPrinter> Printers { get; }
        /// <summary>
        /// No equality check is made, so every assignment raises both notifications. `CanPrint` is
        /// refreshed because a null printer disables printing. The printer choice is not persisted
        /// here.
        /// </summary>
        public IPrinter SelectedPrinter
        {
            get => _selectedPrinter;
            set
            {
                _selectedPrinter = value;
                RaisePropertyChanged(nameof(CanPrint));
                RaiseCurrentPropertyChanged(nameof(SelectedPrinter));
            }
        }
        private RTemplate _selectedTemplate;
        /// <summary>
        /// Acts only on a real change. It persists the template name under the key for the current
        /// mode, which is why `_mode` must be set before this runs. It also refreshes the legal
        /// mark requirement, since a template containing the tag needs a mark before `CanPrint`
        /// turns true.
        /// </summary>
        public RTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (value != _selectedTemplate)
                {
                    _selectedTemplate = value;
                    SavePrinterSettings();
                    RaisePropertyChanged(nameof(ContainsLegalMarkTag));
                    RaisePropertyChanged(nameof(CanPrint));
                }
            }
        }
        private int nbCopies = 1;
        /// <summary>
        /// A changed value is saved right away. `SavePrinterCopiesSettings` ignores zero or
        /// negative counts, so those stay in memory only.
        /// </summary>
        public int Copies
        {
            get => nbCopies;
            set
            {
                if (value != nbCopies)
                {
                    nbCopies = value;
                    SavePrinterCopiesSettings();
                }
            }
        }
        private int nbCodesToPrint = 1;
        /// <summary>
        /// Not persisted. It sets how many SSCC codes are reserved and how many serial numbers are
        /// requested.
        /// </summary>
        public int CodesToPrint
        {
            get => nbCodesToPrint;
            set
            {
                if (value != nbCodesToPrint)
                {
                    nbCodesToPrint = value;
                }
            }
        }
        // ReSharper disable once UnusedMember.Global
        public string NumberOfCodes
        {
            // Gives the counter label text for the SSCC and pallet modes or for carton mode. Case
            // mode gets an empty string because it uses no counted codes.
            get
            {
                if (IsSsccCodePrintMode)
                {
                    return $"{Resources.LabelPrint_NumberCodes}: {RemainingCodes}";
                }

                if (IsJALVEVOCartonMode)
                {
                    return $"{Resources.LabelPrint_NumberInextorCodes}: {RemainingCodes}";
                }

                return string.Empty;
            }
        }
        // ReSharper disable once MemberCanBePrivate.Global
        public int RemainingCodes
        {
            // SSCC and pallet modes ask the SSCC service for its remaining codes. Carton mode
            // counts the held serial numbers. Case mode reports 0.
            get
            {
                if (IsSsccCodePrintMode)
                {
                    return _ssccService.GetRemainingCodes();
                }
                if (IsJALVEVOCartonMode)
                {
                    return _inextorCodes.Count;
                }
                return 0;
            }
        }
        public List<RTemplate> TemplateList { get; private set; }
        public Dictionary<LegalMarks, string> LegalMarkList { get; private set; }
        // ReSharper disable once AssignNullToNotNullAttribute
        private LegalMarks? _selectedLegalMark;
        /// <summary>
        /// Persists the change through the same save routine as the template, then re-evaluates
        /// `CanPrint`.
        /// </summary>
        public LegalMarks? SelectedLegalMark
        {
            get => _selectedLegalMark;
            set
            {
                if (value != _selectedLegalMark)
                {
                    _selectedLegalMark = value;
                    SavePrinterSettings();
                    RaisePropertyChanged(nameof(CanPrint));
                }
            }
        }

        /// <summary>
        /// The literal "{LEGALMARK}" is matched with the ordinal, case-sensitive `string.Contains`.
        /// The result is false when there is no template or the template has no value.
        /// </summary>
        public bool ContainsLegalMarkTag => SelectedTemplate?.Value?.Contains("{LEGALMARK}") == true;

        /// <summary>
        /// Example: with a printer set and a template containing {LEGALMARK}, this is false until a
        /// legal mark is chosen; a template without the tag needs no mark.
        /// </summary>
        public bool CanPrint => _selectedPrinter != null && _selectedTemplate != null && (!ContainsLegalMarkTag || _selectedLegalMark.HasValue);

        private ScanModes _mode;

        public bool IsSsccMode => _mode == ScanModes.SsccCodePrint;

        public bool IsJALVEVOCaseMode => _mode is ScanModes.CaseLabelDirect or ScanModes.CaseLabelWithDoc;

        public bool IsJALVEVOCartonMode => _mode == ScanModes.JALVEVOCartonLabel;

        public bool IsJALVEVOPalletMode => _mode == ScanModes.JALVEVOPalletLabel;

        /// <summary>
        /// Groups the two modes that draw reserved codes from `SsccService`, so code counting and
        /// consumption treat them alike.
        /// </summary>
        public bool IsSsccCodePrintMode => IsSsccMode || IsJALVEVOPalletMode;
        /// <summary>
        /// Only the case modes show the direct print text; every other mode shows the request-label
        /// text.
        /// </summary>
        public string PrintButtonText =>  IsJALVEVOCaseMode ? Resources.PrintLabel_Print : Resources.PrintLabel_RequestPrintLabel;

        private readonly IPrinterService _printerService;
        private readonly PrinterSettingsService _printerSettingsService;
        private readonly SsccService _ssccService;
        private readonly IFormsInteractionService formsInteractionService;
        private ImageSource checkImage;

        private readonly IFacadeService _httpService;

        /// <summary>
        /// Holds the serial numbers fetched for carton mode. Being a set, it drops duplicates, so
        /// the count can be lower than the number returned. Entries are removed as they print, or
        /// all are cleared.
        /// </summary>
        private readonly HashSet<string> _inextorCodes = new HashSet<string>();

        public LabelPrintViewModel(IFormsInteractionService formsInteractionService, ILogger<LabelPrintViewModel> logger,
            PrinterSettingsService printerSettingsService, IPrinterService printerService,
            IFacadeService httpService,
            SsccService ssccService, CrossScanOperationContext crossScanOperationContext) : base(logger)
        {
            _httpService = httpService;

            operationContext = crossScanOperationContext;
            // Begins the transaction before the services are assigned; the print and navigation
            // paths commit it later.
            operationContext.BeginTransaction();

            try
            {
                _printerService = printerService;
                _printerSettingsService = printerSettingsService;
                _ssccService = ssccService;
                this.formsInteractionService = formsInteractionService;

                Printers = _printerSettingsService.Printers;

                // Starts with the service's default printer taken from the same list the picker
                // binds to.
                _selectedPrinter = _printerSettingsService.GetDefaultPrinter(Printers);

                PrintLabelCommand = new SimpleCommand(DoPrintLabel);
                FinishCommand = new SimpleCommand(DoFinish);

                CheckImage = CachedImageSource.GetCachedImageSource(@"Evribex.Tracking.Logistic.Mobile.Images.Misc.CheckTick.png");
            }
            catch (Exception e)
            {
                Logger.LogError(e, @"LabelPrintViewModel:constructor");
                throw;
            }
        }

        /// <summary>
        /// The order matters here: `_mode` is set first because the template category,
        /// `TemplateSettingName` and the save routines all read it. Assigning `SelectedTemplate`
        /// goes through its setter, so a template found at this point is written back to storage. A
        /// stored copy count that is not an integer makes `int.Parse` throw.
        /// </summary>
        public void Initialize(ScanModes mode)
        {
            _mode = mode;

            var category = Helper.GetPrinterTemplateCategory(mode).ToString();

            // Loads templates filtered by type and by the category derived from the mode, so the
            // picker shows only templates for this mode.
            TemplateList = AppContext.Realm.All<RTemplate>().Where(s => s.TemplateType == 2 && s.Category == category).ToList();

            // Restores the template stored for this mode, falling back to the first template in
            // the list.
            SelectedTemplate = LoadZPLFromConfig(AppContext.Realm.Find<RApplicationData>(TemplateSettingName), TemplateList);

            LegalMarkList = LegalMark.LegalMarkList();
            var legalmark = AppContext.Realm.Find<RApplicationData>(@"template.legalmark")?.Value;

            // A stored legal mark is applied only when it parses to a `LegalMarks` value;
            // otherwise none is selected.
            if (!string.IsNullOrWhiteSpace(legalmark) && Enum.TryParse(legalmark, out LegalMarks parsedLegalMark))
            {
                SelectedLegalMark = parsedLegalMark;
            }

            Copies = int.Parse(AppContext.Realm.Find<RApplicationData>(@"template.labelnumbercopies")?.Value ?? @"1");

            _companyPrefix = AppContext.DeviceSettings.SsccCompanyPrefix;
        }

        /// <summary>
        /// Returns null when the list is null or empty. With no stored name, it uses the first
        /// template's name. The lookup ignores case, so a stored "abc" finds "ABC". A stored name
        /// that matches no template returns null rather than falling back.
        /// </summary>
        public static RTemplate LoadZPLFromConfig(RApplicationData tempalteName, List<RTemplate> templatesList)
        {
            if (templatesList == null || !templatesList.Any())
            {
                return null;
            }

            var selectedTemplate = tempalteName?.Value;
            if (string.IsNullOrEmpty(selectedTemplate))
            {
                selectedTemplate = templatesList.FirstOrDefault().Name;
            }

            return templatesList.FirstOrDefault(t => string.Equals(t.Name, selectedTemplate, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Maps the mode to its storage key. Both case modes share one key, and SSCC mode plus any
        /// unlisted mode fall to the sscc key.
        /// </summary>
        private string TemplateSettingName
        {
            get
            {
                switch (_mode)
                {
                    case ScanModes.CaseLabelWithDoc:
                    case ScanModes.CaseLabelDirect:
                        return @"template.casetemplate";

                    case ScanModes.JALVEVOCartonLabel:
                        return @"template.cartontemplate";

                    case ScanModes.JALVEVOPalletLabel:
                        return @"template.pallettemplate";

                    default:
                        return @"template.sscctemplate";
                }
            }
        }

        /// <summary>
        /// Called from both the template and legal mark setters, so each call rewrites both values.
        /// When a Realm transaction is already open, as the operation context's usually is, the
        /// record is added directly; otherwise it is wrapped in `Write`. `Add` with update set to
        /// true overwrites an existing record with the same key.
        /// </summary>
        private void SavePrinterSettings()
        {
            if (_selectedTemplate != null && _selectedTemplate.Name != null)
            {
                if (AppContext.Realm.IsInTransaction)
                {
                    AppContext.Realm.Add(new RApplicationData
                    {
                        Key = TemplateSettingName,
                        Value = _selectedTemplate.Name,
                        KeepOnUnregister = true
                    }, true);
                }
                else
                {
                    AppContext.Realm.Write(() =>
                    {
                        AppContext.Realm.Add(new RApplicationData
                        {
                            Key = TemplateSettingName,
                            Value = _selectedTemplate.Name,
                            KeepOnUnregister = true
                        }, true);
                    });
                }
            }

            // A cleared (null) legal mark leaves the previously stored value in place. Unlike the
            // template name, the legal mark is stored with `KeepOnUnregister` false.
            if (_selectedLegalMark.HasValue)
            {
                if (AppContext.Realm.IsInTransaction)
                {
                    AppContext.Realm.Add(new RApplicationData
                    {
                        Key = @"template.legalmark",
                        Value = _selectedLegalMark.ToString(),
                        KeepOnUnregister = false
                    }, true);
                }
                else
                {
                    AppContext.Realm.Write(() =>
                    {
                        AppContext.Realm.Add(new RApplicationData
                        {
                            Key = @"template.legalmark",
                            Value = _selectedLegalMark.ToString(),
                            KeepOnUnregister = false
                        }, true);
                    });
                }
            }
        }

        /// <summary>
        /// Uses the same in-transaction versus `Write` split as `SavePrinterSettings`. The value is
        /// stored as text and parsed back in `Initialize`.
        /// </summary>
        private void SavePrinterCopiesSettings()
        {
            if (nbCopies > 0)
            {
                if (AppContext.Realm.IsInTransaction)
                {
                    AppContext.Realm.Add(new RApplicationData
                    {
                        Key = @"template.labelnumbercopies",
                        Value = nbCopies.ToString(),
                        KeepOnUnregister = true
                    }, true);
                }
                else
                {
                    AppContext.Realm.Write(() =>
                    {
                        AppContext.Realm.Add(new RApplicationData
                        {
                            Key = @"template.labelnumbercopies",
                            Value = nbCopies.ToString(),
                            KeepOnUnregister = true
                        }, true);
                    });
                }
            }
        }

        /// <summary>
        /// Raised after codes are consumed, removed or requested, since counts and printability may
        /// have changed.
        /// </summary>
        private void RefreshUi()
        {
            RaisePropertyChanged(nameof(CanPrint));
            RaisePropertyChanged(nameof(NumberOfCodes));
            RaisePropertyChanged(nameof(RemainingCodes));
        }

        public SimpleCommand PrintLabelCommand { get; set; }
        public SimpleCommand FinishCommand { get; set; }

        /// <summary>
        /// Guards against re-entry: a second tap while printing is awaited returns at once.
        /// </summary>
        private bool isPrinting = false;

        /// <summary>
        /// The progress dialog is passed to the mode methods so they can hide it before showing
        /// messages or confirmations. A null result means the print was aborted or failed
        /// validation, and then no codes are processed.
        /// </summary>
        private async void DoPrintLabel()
        {
            if (isPrinting)
            {
                return;
            }

            isPrinting = true;

            using var dlg = PopupDialogs.ShowProgressDialog(Resources.PrinterLabel_InitializingPrint, false);
            PrintedLabels printedLabels = null;

            if (IsSsccMode)
            {
                printedLabels = await PrintSsccBarcode();
            }
            else if (IsJALVEVOCartonMode)
            {
                printedLabels = await PrintJALVEVOCarton(dlg);
            }
            else if (IsJALVEVOCaseMode)
            {
                printedLabels = await PrintJALVEVOCase(dlg);
            }
            else if (IsJALVEVOPalletMode)
            {
                printedLabels = await PrintJALVEVOPallet(AppContext, dlg);
            }

            dlg.Hide();
            if (printedLabels != null)
            {
                await ProcessPrintedCodes(printedLabels);
            }

            dlg.Dispose();
            isPrinting = false;
        }

        /// <summary>
        /// When fewer codes remain than requested, the user is asked to fetch more. For example,
        /// with 3 remaining and 5 to print, a request runs first. The reserved codes go into the
        /// result so `ProcessPrintedCodes` can consume or release each one.
        /// </summary>
        private async Task<PrintedLabels> PrintSsccBarcode()
        {
            if (RemainingCodes < CodesToPrint)
            {
                if (!await RequestNewSsccCodes())
                {
                    return null;
                }
            }

            ISscc[] codes = await _ssccService.GetReservedSsccCodes(nbCodesToPrint);

            var barcodesToPrint =
                LabelProperty.GenerateSsccLabelProperties(_companyPrefix, Copies, null, null, null, SelectedLegalMark, codes.ToArray());

            return new PrintedLabels(await _printerService.PrintLabel(_selectedPrinter, _selectedTemplate?.Value, barcodesToPrint), codes);
        }

        /// <summary>
        /// Prints one label for every held serial number, not `CodesToPrint` labels. For example,
        /// with 7 held and 5 wanted, no request is made and 7 labels are built. A serial number
        /// whose label cannot be built shows an error and is skipped, while the others still print.
        /// </summary>
        private async Task<PrintedLabels> PrintJALVEVOCarton(IProgressDialog dialog)
        {
            if (RemainingCodes < CodesToPrint)
            {
                if (!await RequestNewInextorCodes())
                {
                    return null;
                }
            }

            var barcodesToPrint = new List<LabelProperty>();

            RDocument log = AppContext.WorkingDocument;

            if (!ExtractProductInfo(log, dialog, out RProperty gtin, out RProperty productCode))
            {
                return null;
            }

            // Tags are matched once and shared by every label built in the loop.
            var matches = regExp.Matches(_selectedTemplate?.Value);
            foreach (string inextorCode in _inextorCodes)
            {
                LabelProperty lp = LabelProperty.GenerateCartonLabelProperties(AppContext, log, matches, Copies, productCode.Value, gtin.Value, inextorCode, SelectedLegalMark);

                if (lp != null)
                {
                    barcodesToPrint.Add(lp);
                }
                else
                {
                    formsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.PrintLabel_NoItemCodeErrorBody, Resources.Button_Close);
                }
            }

            return new PrintedLabels(await _printerService.PrintLabel(_selectedPrinter, _selectedTemplate?.Value, barcodesToPrint), Enumerable.Empty<ISscc>());
        }

        /// <summary>
        /// Builds a single label with no code reservation. If the label's barcode equals the last
        /// case printed, ignoring case, the dialog is hidden while the user confirms a duplicate
        /// and shown again if they accept.
        /// </summary>
        private async Task<PrintedLabels> PrintJALVEVOCase(IProgressDialog dialog)
        {
            var barcodesToPrint = new List<LabelProperty>();

            RDocument log = AppContext.WorkingDocument;

            if (!ExtractProductInfo(log, dialog, out RProperty gtin, out RProperty productCode))
            {
                return null;
            }

            var matches = regExp.Matches(_selectedTemplate?.Value);

            LabelProperty lp = LabelProperty.GenerateCaseLabelProperties(AppContext, log, matches, Copies, productCode.Value, gtin.Value, SelectedLegalMark);

            if (lp != null)
            {
                barcodesToPrint.Add(lp);
            }
            else
            {
                formsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.PrintLabel_NoItemCodeErrorBody, Resources.Button_Close);
                return null;
            }

            if (barcodesToPrint.Any() && barcodesToPrint[0].Barcode != null &&
                barcodesToPrint[0].Barcode.Equals(AppContext.LastJalvevoCasePrinted, StringComparison.InvariantCultureIgnoreCase))
            {
                dialog.Hide();
                if (!await NavigationService.Confirm(Resources.MessageBox_InformationTitle, Resources.PrintLabel_WarnDuplicateCase, Resources.Yes, Resources.No))
                {
                    return null;
                }

                dialog.Show();
            }

            return new PrintedLabels(await _printerService.PrintLabel(_selectedPrinter, _selectedTemplate?.Value, barcodesToPrint), Enumerable.Empty<ISscc>());
        }

        /// <summary>
        /// Checks the code supply first, then the document's product data. Codes are reserved only
        /// after both checks pass. The label generator gets the `appContext` parameter, while the
        /// document comes from the `AppContext` property.
        /// </summary>
        private async Task<PrintedLabels> PrintJALVEVOPallet(IApplicationContext appContext, IProgressDialog dialog)
        {
            if (RemainingCodes < CodesToPrint)
            {
                if (!await RequestNewSsccCodes())
                {
                    return null;
                }
            }

            RDocument log = AppContext.WorkingDocument;

            if (!ExtractProductInfo(log, dialog, out RProperty gtin, out RProperty productCode))
            {
                return null;
            }

            ISscc[] codes = await _ssccService.GetReservedSsccCodes(nbCodesToPrint);
            var matches = regExp.Matches(_selectedTemplate?.Value);

            var barcodesToPrint = LabelProperty.GeneratePalletLabelProperties(appContext, log, matches, Copies, gtin.Value, SelectedLegalMark, codes);

            // An empty label list counts as missing item data, and the print is abandoned.
            if (!barcodesToPrint.Any())
            {
                dialog.Hide();
                formsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.PrintLabel_NoItemCodeErrorBody, Resources.Button_Close);
                return null;
            }

            return new PrintedLabels(await _printerService.PrintLabel(_selectedPrinter, _selectedTemplate?.Value, barcodesToPrint), codes);
        }

        /// <summary>
        /// Branches on the value returned by `ManagePrintResult`. When it is false, only codes
        /// found in the printer's printed list are consumed, carton codes are removed one by one,
        /// and the transaction is committed unconditionally. When it is true, SSCC codes are
        /// matched the same way, carton codes are all cleared, the case code is recorded, and the
        /// commit happens only if a transaction is open.
        /// </summary>
        private async Task ProcessPrintedCodes(PrintedLabels printedLabels)
        {
            var managed = _printerService.ManagePrintResult(printedLabels.PrinterResult);
            if (!managed)
            {
                if (IsSsccCodePrintMode)
                {
                    foreach (ISscc code in printedLabels.Ssccs)
                    {
                        // The comparison is ordinal; in pallet mode only the first 20 characters
                        // of a longer printed string are compared, otherwise a code counts as
                        // printed only if it matches exactly.
                        if (printedLabels.PrinterResult.PrintedCodes.FirstOrDefault(c => (IsJALVEVOPalletMode && c.Length > 20 ? c.Substring(0, 20) : c).Equals(code.Code, StringComparison.Ordinal)) != null)
                        {
                            // Consumption is awaited while release is not. Each reserved code is
                            // disposed after either path.
                            Logger.LogInformation("LabelPrintViewModel.ProcessPrintedCodes Error: Consume code {code}!.", code.Code);
                            await code.Consume();
                        }
                        else
                        {
                            Logger.LogInformation("LabelPrintViewModel.ProcessPrintedCodes Error: Release code {code}!.", code.Code);
                            code.Release();
                        }

                        code.Dispose();
                    }
                }
                else if (IsJALVEVOCartonMode && printedLabels.PrinterResult.PrintedCodes != null)
                {
                    foreach (string printedCode in printedLabels.PrinterResult.PrintedCodes)
                    {
                        // Removes only the printed serial numbers, so any unprinted ones stay for
                        // the next run. For example, with 5 held and 3 printed, 2 remain and
                        // `RemainingCodes` shows 2.
                        _inextorCodes.Remove(printedCode);
                    }
                }

                // Commits and refreshes, then returns so the branch below does not run as well.
                operationContext.CommitTransaction();
                RefreshUi();
                return;
            }

            if (IsSsccCodePrintMode)
            {
                // In pallet mode every printed string is cut to its first 20 characters before
                // comparison; other modes compare the full printed string.
                List<string> codeToDelete = printedLabels.PrinterResult.PrintedCodes;
                if (IsJALVEVOPalletMode)
                {
                    codeToDelete = printedLabels.PrinterResult.PrintedCodes.Select(c => c.Substring(0, 20)).ToList();
                }

                foreach (ISscc ssccCode in printedLabels.Ssccs)
                {
                    if (codeToDelete.FirstOrDefault(c => c.Equals(ssccCode.Code, StringComparison.Ordinal)) != null)
                    {
                        Logger.LogDebug("LabelPrintViewModel.ProcessPrintedCodes: Consume code {code}!.", ssccCode.Code);
                        await ssccCode.Consume();
                    }
                    else
                    {
                        Logger.LogDebug("LabelPrintViewModel.ProcessPrintedCodes: Release code {code}!.", ssccCode.Code);
                        ssccCode.Release();
                    }

                    ssccCode.Dispose();
                }
            }
            else if (IsJALVEVOCartonMode)
            {
                // Every held serial number is discarded, whatever the printed list contains.
                _inextorCodes.Clear();
            }
            else if (IsJALVEVOCaseMode)
            {
                if (printedLabels.PrinterResult.PrintedCodes != null && printedLabels.PrinterResult.PrintedCodes.Any())
                {
                    // The first printed code is kept as the last case label, and PrintJALVEVOCase
                    // compares against it to warn before the same case is printed again.
                    AppContext.LastJalvevoCasePrinted = printedLabels.PrinterResult.PrintedCodes[0];
                }
            }

            // Commits only when the operation context still has an open transaction.
            if (operationContext.Realm.IsInTransaction)
            {
                Logger.LogDebug($"{nameof(LabelPrintViewModel)}.{nameof(ProcessPrintedCodes)}: TransactionCommited!.");
                operationContext.CommitTransaction();
            }

            RefreshUi();
        }

        /// <summary>
        /// Looks up document properties named "product" and "gtin", ignoring case. Only their
        /// presence is checked, not their values. On failure it hides the dialog, shows an error
        /// and returns false, leaving both out values possibly null.
        /// </summary>
        private bool ExtractProductInfo(RDocument workingDocument, IProgressDialog dlg, out RProperty gtin, out RProperty productCode)
        {
            productCode =
                workingDocument?.Properties.FirstOrDefault(dp => dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));
            gtin = workingDocument?.Properties.FirstOrDefault(dp => dp.Name.Equals("gtin", StringComparison.OrdinalIgnoreCase));

            if (workingDocument == null || productCode == null || gtin == null)
            {
                dlg.Hide();
                formsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.PrintLabel_DocumentPropertyErrorBody, Resources.Button_Close);
                return false;
            }

            return true;
        }

        /// <summary>
        /// SSCC mode resets the scan operation, clears and commits the context, and returns to the
        /// root page. Other modes begin a transaction again before popping back one page.
        /// </summary>
        public async void DoBack()
        {
            if (IsSsccMode)
            {
                AppContext.ResetScanOperation();
                operationContext.ClearContext();
                operationContext.CommitTransaction();

                await NavigationService.PopToRoot();
            }
            else
            {
                operationContext.BeginTransaction();
                await NavigationService.Pop(TransitionType.CarouselLeft);
            }
        }

        /// <summary>
        /// Commits before clearing the context, the reverse of the order `DoBack` uses in SSCC
        /// mode.
        /// </summary>
        private async void DoFinish()
        {
            AppContext.ResetScanOperation();
            operationContext.CommitTransaction();
            operationContext.ClearContext();
            await NavigationService.PopToRoot();
        }

        /// <summary>
        /// Requests the shortfall plus one configured range. For example, with `CodesToPrint` 5,
        /// `RemainingCodes` 3 and a range size of 100, 102 codes are requested. It returns false
        /// when the user declines or the service reports failure, and refreshes the counters only
        /// on success.
        /// </summary>
        private async Task<bool> RequestNewSsccCodes()
        {
            int nbCodesToRequest = CodesToPrint - RemainingCodes + AppContext.DeviceSettings.SsccRangeSize;
            if (!await NavigationService.Confirm(Resources.MessageBox_InformationTitle,
                Resources.PrintLabel_ErrorNbSsccCodesBody + " " + Environment.NewLine + " " +
                string.Format(Resources.PrintLabel_RequestNewCode, nbCodesToRequest),
                Resources.Yes, Resources.No))
            {
                return false;
            }

            bool resquestSuccess = await _ssccService.RequestSsccCodesForUi(nbCodesToRequest);

            if (!resquestSuccess)
            {
                return false;
            }

            RefreshUi();

            return true;
        }

        /**
         * Request new codes from api and check that codes were returned.
         */
        private async Task<bool> RequestNewInextorCodes()
        {
            // Asks for exactly `CodesToPrint` serial numbers; no extra range is added as in the
            // SSCC request.
            int nbcodesexpected = CodesToPrint;

            if (!await NavigationService.Confirm(Resources.MessageBox_InformationTitle,
                string.Format(Resources.PrintLabel_RequestNewCode, nbcodesexpected) ?? "",
                Resources.Yes, Resources.No))
            {
                return false;
            }

            List<string> resquestSuccess = await RequestSerialNumbers();

            // Returned serial numbers are added to the existing set, so leftovers from earlier
            // runs are kept. A null or empty reply shows an error and aborts the print.
            if (resquestSuccess != null && resquestSuccess.Any())
            {
                foreach (var sn in resquestSuccess)
                {
                    _inextorCodes.Add(sn);
                }

                RefreshUi();
            }
            else
            {
                formsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.PrintLabel_RequestSerialNumberErrorBody, Resources.Button_Close);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs a non-empty product value on the working document, and passes it with "Bundles"
        /// and `CodesToPrint` to the web service. Any exception is logged and shown to the user,
        /// and null is returned so the caller treats the request as failed.
        /// </summary>
        private async Task<List<string>> RequestSerialNumbers()
        {
            try
            {
                var productcode = AppContext.WorkingDocument?.Properties.FirstOrDefault(
                    dp => dp.Name.Equals("product", StringComparison.OrdinalIgnoreCase));

                if (productcode == null || string.IsNullOrEmpty(productcode.Value))
                {
                    Logger.LogError("InextorCodeViewModel:DoGenerateSerialNumber No Product Code defined in the preparation template");
                    formsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.InextorCode_NoProductCode, Resources.Button_Close);
                    return null;
                }

                // Passes the service's list straight through; an empty list is rejected by the
                // caller.
                return await _httpService.GenerateSerialNumbers(productcode.Value, @"Bundles", CodesToPrint);
            }
            catch (Exception e)
            {
                Logger.LogError(e, @"InextorCodeViewModel:DoGenerateSerialNumber Error requesting new serial number");
                formsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, string.Format(Resources.InextorCode_GenerationIssue, e.Message), Resources.Button_Close);
            }

            return null;
        }

        // ReSharper disable once UnusedMember.Global
        public ImageSource CheckImage
        {
            get => checkImage;
            // `SetProperty` stores the image and raises the change notification for the bound
            // check image.
            set => this.SetProperty(ref checkImage, value);
        }

        /*
         * Dispose used item
         */
        public void Dispose()
        {
            // Clears only the cached image reference; the services and operation context are left
            // untouched here.
            CheckImage = null;
        }
    }
}
