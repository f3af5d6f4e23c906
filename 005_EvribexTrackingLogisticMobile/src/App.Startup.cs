/*
 * Startup helpers for the App class. InitializeMainPage wraps the first page in a
 * TransitionNavigationPage, hands it to the navigation service and then makes it the app's
 * MainPage. Other helpers warn the user about a rooted device and close the app, prune database
 * and Realm backups, and answer app-link requests by reading a document id and callback link from
 * a dynamic barcode payload. Two factories build list cell templates that show one bound text
 * property. BriveriaLink pairs a scan mode with a payload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Evribex.Tracking.Logistic.Mobile.Controls;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.UI;
using AppResources = Evribex.Tracking.Logistic.Mobile.Properties.Resources;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class App : Xamarin.Forms.Application
    {
        private void InitializeMainPage(Page mainPage)
        {
            TransitionNavigationPage transitionMainPage = new TransitionNavigationPage(mainPage);

            ((NavigationService)NavigationService).InitializeNavigation(transitionMainPage);
            transitionMainPage.BarBackgroundColor = Color.FromHex("#E0E0E0");
            transitionMainPage.BarTextColor = Color.Black;

            MainPage = transitionMainPage;
        }

        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        private async void ShowRootedDeviceAlert(IRootDetectionService rootDetectionService)
        {
            await NavigationService.MessageBox(
                AppResources.MessageBox_WarningTitle,
                AppResources.RootedDevice_Alert,
                AppResources.Button_Confirm);

            // Runs only after the awaited message box completes, so the app closes once the user
            // has dismissed the warning.
            rootDetectionService.CloseApp();
        }

        private void CleanUpDatabaseBackups()
        {
            FileHelper.CleanUpDatabaseBackups(30);
        }

        private void CleanUpRealmBackups()
        {
            FileHelper.CleanUpRealmBackups(30);
        }

        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        private async void SendAppLinkFeedback(string payload, ScanModes operation)
        {
            string content = DynamicBarcodeHandler.TryToDecode(payload);

            DynamicBarcode dynamicBarcode = DynamicBarcodeHandler.DetermineOldDynamicBarcode(content);

            // Flattens the barcode's property groups into one dictionary with upper-cased keys.
            // Keys differing only by case, such as "document" and "Document", collide and make
            // ToDictionary throw.
            Dictionary<string, string> properties = dynamicBarcode?
                .properties?
                .SelectMany(p => p)
                .ToDictionary(p => p.Key.ToUpper(), p => p.Value.ToString());

            string documentId = null;
            string appLink = null;

            // Both sides are upper-cased, so the lookup ignores case. A missing barcode or
            // property list leaves properties null, and the flag becomes false.
            bool hasDocument = properties?.TryGetValue(
                "document".ToUpper(), out documentId) ?? false;

            bool hasCallback = properties?.TryGetValue(
                "Callback".ToUpper(), out appLink) ?? false;

            // Feedback is sent only when a document id and a non-blank callback link were both
            // found. Otherwise the decoded content is logged as a warning.
            if (dynamicBarcode != null && hasDocument && documentId != null
                    && hasCallback && !string.IsNullOrWhiteSpace(appLink))
            {
                await AppLink.SendApplicationFeedback(appLink, operation, documentId, false);
            }
            else
            {
                Logger.LogWarning("App:OnAppLinkRequestReceived. The payload is not a valid dynamic barcode. {PAYLOAD}", content);
            }
        }

        private DataTemplate CreateProductDescriptionTemplate()
        {
            // The factory runs once for each cell, so the style is looked up again each time a
            // cell is created.
            return new DataTemplate(() =>
            {
                Label label = new Label
                {
                    Style = (Style)Resources["AutoCompleteInputTemplateLabel"]
                };
                label.SetBinding(Label.TextProperty, "ProductDescription");

                return new ViewCell { View = label };
            });
        }

        private DataTemplate CreateTranslatedNameTemplate()
        {
            return new DataTemplate(() =>
            {
                Label label = new Label
                {
                    Style = (Style)Resources["AutoCompleteInputTemplateLabel"]
                };
                label.SetBinding(Label.TextProperty, "TranslatedName");

                return new ViewCell { View = label };
            });
        }
    }
    
    /// <summary>
    /// Plain holder for a scan mode and its payload; both properties stay writable after
    /// construction.
    /// </summary>
    public class BriveriaLink
    {
        public BriveriaLink(ScanModes operation, string payload)
        {
            Operation = operation;
            Payload = payload;
        }

        public ScanModes Operation { get; set; }
        
        public string Payload { get; set; }
    }
}
