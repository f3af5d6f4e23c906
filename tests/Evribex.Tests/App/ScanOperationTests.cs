/*
 * Runs scan operations end to end. Each test opens an operation from the menu and fills in its
 * preparation form. It then scans codes with scan commands and either finishes with CheckTick or
 * cancels with Close. Results are read back from the Realm store through RealmGate (events, items
 * and their aggregated children) or from what the server received, through Stored(). OpenScanIn
 * enrolls a device and reaches the scanning screen, and Operation runs any mode through to the
 * menu. Events and Item each open their own Realm instance per call.
 */
using System.Linq;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Model;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Evribex.Tests.App
{
    /// <summary>
    /// A scan operation from the menu: the preparation screen, the scanning screen, Finish or Cancel.
    /// </summary>
    public class ScanOperationTests : AppStartTest
    {
        /// <summary>
        /// These are GS1 element strings: AI 01 with GTIN 09506000134352, then AI 21 with serial
        /// ABC123. Pack2 differs only in its serial, so both codes are the same product but are
        /// distinct items.
        /// </summary>
        private const string Pack1 = "010950600013435221ABC123";
        private const string Pack2 = "010950600013435221ABC124";
        /// <summary>
        /// This is AI 00 followed by the 18-digit SSCC. The store keeps the code without the
        /// leading 00.
        /// </summary>
        private const string Sscc = "00106141411234567897";

        /// <summary>
        /// Loads all events into memory with ToList, then filters them there to the Receipt type,
        /// which is the type a Scan in operation records in these tests.
        /// </summary>
        private REvent[] Events()
        {
            using var realm = Device.Services.GetRequiredService<RealmGate>().GetInstance();
            return realm.All<REvent>().ToList().Where(e => e.EventType == "Receipt").ToArray();
        }

        /// <summary>
        /// Each caller gets a freshly enrolled device with its own activation code. Every screen
        /// change is asserted, so a failure points at the step that broke.
        /// </summary>
        private void OpenScanIn(string document)
        {
            StartEnrolled();
            Assert.Contains("=== DynamicPropertiesView", Device.Command("tap Scan in"));
            Device.Command($"type Document = {document}");
            Assert.Contains("=== ScanOperationView", Device.Command("tap Next"));
        }

        [Fact]
        public void ScannedCodesAreCountedOnceAndFinishStoresOneFinalizedEvent()
        {
            OpenScanIn("DN-7");
            Device.Command($"scan {Pack1}");
            Device.Command($"scan {Pack2}");
            // Scanning Pack1 again adds no item: the product line shows 2, one for each distinct
            // serial.
            string screen = Device.Command($"scan {Pack1}");
            Assert.Contains("Product one | P1 | 09506000134352 | Unit type pack | 2", screen);
            Device.Command($"scan {Sscc}");

            // Finishing returns to the menu and must leave exactly one finalized Receipt event
            // carrying the typed document number.
            Assert.StartsWith("=== MenuView", Device.Command("tap CheckTick"));
            var receipt = Assert.Single(Events());
            Assert.True(receipt.Finalized);
            Assert.Equal("DN-7", receipt.Document.DocumentNumber);
            // The SSCC is kept without its application identifier.
            Assert.Equal(new[] { Sscc.Substring(2), Pack1, Pack2 }.OrderBy(c => c), receipt.Items.ToList().Select(i => i.ItemCode).OrderBy(c => c));
        }

        [Fact]
        public void AnSgtinsElementStringAndItsDigitalLinkAreOneItem()
        {
            OpenScanIn("DN-11");
            Device.Command($"scan {Pack1}");
            // The Digital Link URI holds the same GTIN and serial as Pack1, so the count stays 1.
            // Only the element-string form is stored.
            Assert.Contains("Product one | P1 | 09506000134352 | Unit type pack | 1", Device.Command("scan https://id.gs1.org/01/09506000134352/21/ABC123"));

            Device.Command("tap CheckTick");
            Assert.Equal(new[] { Pack1 }, Assert.Single(Events()).Items.ToList().Select(i => i.ItemCode));
        }

        [Fact]
        public void APhoneWithoutAVendorScannerScansThroughTheCamera()
        {
            // This device configuration has no vendor scanner, so the Next tap opens the camera
            // page instead of the scanning list.
            Config.Manufacturer = "Samsung";
            Config.Model = "SM-G991B";
            StartEnrolled();
            Device.Command("tap Scan in");
            Device.Command("type Document = DN-12");

            Assert.StartsWith("=== CameraScannerPage", Device.Command("tap Next"));
            string screen = Device.Command($"scan {Pack1}");
            Assert.StartsWith("=== ScanOperationView", screen);
            Assert.Contains("Product one | P1 | 09506000134352 | Unit type pack | 1", screen);
        }

        [Fact]
        public void OnAZebraDeviceAScanReachesTheListThroughDataWedge()
        {
            Config.Manufacturer = "Zebra";
            Config.Model = "TC52";
            // Removing the app's profile from the DataWedge service makes the first start take the
            // path that creates the profile.
            global::Zebra.DataWedge.DataWedgeService.Profiles.Remove("Briveria");
            // The first start makes the app's DataWedge profile and asks for a restart.
            Assert.Contains("Zebra Profile has been created", Start().Screen());

            OpenScanIn("DN-13");
            Assert.Contains("Product one | P1 | 09506000134352 | Unit type pack | 1", Device.Command($"scan {Pack1}"));
        }

        [Fact]
        public void AnUnknownCodeIsRefusedWithItsMessage()
        {
            OpenScanIn("DN-8");
            // The error dialog shows its title, then the raw code on the next line.
            Assert.Contains("*** Error title: Invalid code body\nNOT-A-CODE", Device.Command("scan NOT-A-CODE"));
        }

        [Fact]
        public void CancelLeavesNoEvent()
        {
            OpenScanIn("DN-9");
            Device.Command($"scan {Pack1}");
            Device.Command("tap Close");
            // Close asks for confirmation, and answering Yes discards the operation, so no Receipt
            // event is stored.
            Assert.StartsWith("=== MenuView", Device.Command("answer Yes"));
            Assert.Empty(Events());
        }

        [Fact]
        public void EveryOperationOfTheMenuOpensItsFormAndAScanOperationAndADocumentFinishAndAreSent()
        {
            StartEnrolled();
            // Each menu operation must open its preparation form; back returns to the menu so that
            // the next tap can find its entry.
            foreach (string operation in new[] { "Code activation", "Scan in", "Scan return", "Return by delivery note", "Pre determined sales via transport",
                "Pre determined sales via postal consignment", "Direct sale trip", "Vending machine trip", "Direct sale", "Transloading",
                "Transloading by delivery note", "Aggregate", "Disaggregate", "Pallet rework", "Partial disaggregation", "Scan open", "Scan damaged",
                "Import", "Finished goods", "Return edit re dispatch", "Inventory", "Scan generic" })
            {
                Assert.StartsWith("=== DynamicPropertiesView", Device.Command($"tap {operation}"));
                Device.Command("back");
            }

            Device.Command("tap Return by delivery note");
            Device.Command("type Document = RDN-1");
            Device.Command("tap Next");
            Device.Command("scan 010950600013435221RDN001");
            // Two distinct serials of one GTIN give the count 2 for that product.
            Assert.Contains("| Unit type pack | 2", Device.Command("scan 010950600013435221RDN002"));
            Assert.StartsWith("=== MenuView", Device.Command("tap CheckTick"));
            // Each document type opens its own form. The typed number is the document name with
            // its spaces replaced, for example "Add delivery note" becomes Add-delivery-note-1,
            // and the stored JSON is later searched for that key.
            foreach (string document in new[] { "Add delivery note", "Add invoice", "Add payment receipt" })
            {
                Device.Command("tap Create documents");
                Assert.StartsWith("=== DynamicPropertiesView", Device.Command($"tap {document}"));
                Device.Command($"type Document = {document.Replace(' ', '-')}-1");
                Assert.StartsWith("=== MenuView", Device.Command("tap Confirm"));
            }
            // Synchronization sends the three created documents and reports their count.
            Assert.Contains("Summary created documents out: 3", Device.Command("tap Synchronization"));

            string stored = Stored();
            Assert.Contains("010950600013435221RDN002", stored);
            foreach (string document in new[] { "Add-delivery-note-1", "Add-invoice-1", "Add-payment-receipt-1" })
                Assert.Contains($"\"key\":\"{document}\"", stored);
        }

        [Fact]
        public void AnAppLinksDynamicBarcodeFillsTheOperationsField()
        {
            StartEnrolled();
            // The payload as a dynamic barcode carries it: a list of field values, gzipped and in base64.
            using var zipped = new System.IO.MemoryStream();
            // The GZipStream is disposed at the end of this using, before ToArray, so its gzip
            // trailer is already written into the memory stream.
            using (var gzip = new System.IO.Compression.GZipStream(zipped, System.IO.Compression.CompressionLevel.Optimal))
                gzip.Write(System.Text.Encoding.UTF8.GetBytes("[{\"document\":\"AG-5\"}]"));

            string screen = Device.Command($"link inxtd://open?op=Aggregate&pl={System.Convert.ToBase64String(zipped.ToArray())}");

            Assert.StartsWith("=== DynamicPropertiesView", screen);
            // The payload's document value fills the Document field of the Aggregate form.
            Assert.Contains("<Document: AG-5>", screen);
        }

        /// <summary>
        /// Finds an item by its store key, which for an SSCC is the code without its AI 00.
        /// </summary>
        private RItem Item(string code)
        {
            using var realm = Device.Services.GetRequiredService<RealmGate>().GetInstance();
            return realm.Find<RItem>(code);
        }

        /// <summary>
        /// A "Next" entry in codes is sent as a tap rather than a scan. This lets a caller move
        /// from the container step to the children step. The helper asserts the final return to the
        /// menu.
        /// </summary>
        private void Operation(string mode, string document, params string[] codes)
        {
            Device.Command($"tap {mode}");
            Device.Command($"type Document = {document}");
            Device.Command("tap Next");
            foreach (string code in codes)
                Device.Command(code == "Next" ? "tap Next" : $"scan {code}");
            Assert.StartsWith("=== MenuView", Device.Command("tap CheckTick"));
        }

        [Fact]
        public void AnAggregationPutsTheScannedItemsInTheContainerOnceAndAPartialDisaggregationTakesOnlyItsChildrenOut()
        {
            StartEnrolled();
            // Pack1 is scanned twice but must appear only once among the container's children.
            Operation("Aggregate", "AG-1", Sscc, "Next", Pack1, Pack2, Pack1);
            Assert.Equal(new[] { Pack1, Pack2 }, Item(Sscc.Substring(2)).AggregatedChildren.ToList().Select(c => c.ItemCode).OrderBy(c => c));

            Device.Command("tap Partial disaggregation");
            Device.Command("type Document = PD-1");
            Device.Command("tap Next");
            Device.Command($"scan {Sscc}");
            // The second line of the screen is the operation title, which shows that Next kept the
            // partial disaggregation screen open.
            Assert.Equal("Partial disaggregation", Device.Command("tap Next").Split('\n')[1].Trim());
            // This serial is not a child of the scanned container, so it is refused, and the
            // dialog must be closed before scanning can go on.
            Assert.Contains("*** Error title: Partial disaggregation wrong child", Device.Command("scan 010950600013435221ABC099"));
            Device.Command("answer Close");
            Device.Command($"scan {Pack1}");
            Assert.StartsWith("=== MenuView", Device.Command("tap CheckTick"));
            // Only Pack1 was taken out, so Pack2 is the one child left.
            Assert.Equal(new[] { Pack2 }, Item(Sscc.Substring(2)).AggregatedChildren.ToList().Select(c => c.ItemCode));
        }

        [Fact]
        public void APalletReworkRecordsTheScannedContainerAsItsParent()
        {
            StartEnrolled();
            Operation("Pallet rework", "PR-1", Sscc, "Next", Pack1);

            using var realm = Device.Services.GetRequiredService<RealmGate>().GetInstance();
            // The first item of the PR-1 event is the scanned container.
            RItem parent = realm.All<REvent>().ToList().Single(e => e.Document?.DocumentNumber == "PR-1").Items.First();
            Assert.Equal(Sscc.Substring(2), parent.ItemCode);
            Assert.Equal(new[] { Pack1 }, parent.AggregatedChildren.ToList().Select(c => c.ItemCode));
        }

        [Fact]
        public void AnUnlabelledProductIsCountedWithTheQuantityChosen()
        {
            OpenScanIn("DN-10");
            // Scanning the GTIN alone, with no serial, leads to the quantity preparation screen,
            // and scanning it again leads to the quantity selector.
            Assert.StartsWith("=== SelectQuantitiesPreparationView", Device.Command("scan 09506000134352"));
            Assert.StartsWith("=== SelectQuantitiesView", Device.Command("scan 09506000134352"));
            Device.Command("tap +10");
            Device.Command("tap +1");
            // Taps of +10 and +1 end at the asserted quantity 12, so the selector starts at 1.
            Assert.StartsWith("=== ScanOperationView", Device.Command("tap CheckTick"));
            // This second CheckTick finishes the operation itself.
            Device.Command("tap CheckTick");

            var item = Assert.Single(Assert.Single(Events()).Items.ToList());
            Assert.Equal("09506000134352", item.ProductBarcode);
            Assert.Equal(12, item.Quantity);
        }
    }
}
