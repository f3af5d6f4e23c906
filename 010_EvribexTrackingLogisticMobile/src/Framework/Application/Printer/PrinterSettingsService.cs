/*
 * Keeps the configured printers in a JSON file in the config folder and validates additions and
 * edits against them. Every operation reads the whole list through Printers, changes it in memory
 * and rewrites the whole file, so nothing is cached between calls except the file path. Reading
 * also upgrades older content in place: it renames namespaces in type names and rewrites files
 * carrying $type markers into the PrinterType form that PrinterConverter understands. Validation
 * failures are shown to the user through the interaction service and returned as false.
 */
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.UI;
using Newtonsoft.Json;
using Evribex.Tracking.Logistic.Mobile.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer
{
    public class PrinterSettingsService
    {
        /// <summary>
        /// Full path of printersettings.config, fixed at construction; every read and write uses
        /// it.
        /// </summary>
        private readonly string _printerSettingsPath;

        private readonly IFormsInteractionService _interactionService;

        /// <summary>
        /// Reads the file again on every access, so each caller gets its own list, and changes only
        /// persist once written back. Any read or parse error yields an empty list; a file that
        /// cannot be read is moved aside first, so that saving a printer does not overwrite it.
        /// </summary>
        public List<IPrinter> Printers
        {
            get
            {
                try
                {
                    var fileContent = File.ReadAllText(_printerSettingsPath);
                    // Type names ending in the bare ...Mobile name, followed by a quote or by
                    // "]]", are renamed to ...Mobile.Printing, and the file is rewritten before
                    // parsing.
                    if(fileContent.IndexOf("Evribex.Tracking.Logistic.Mobile\"") != -1)
                    {
                        fileContent = fileContent.Replace("Evribex.Tracking.Logistic.Mobile\"", "Evribex.Tracking.Logistic.Mobile.Printing\"");
                        fileContent = fileContent.Replace("Evribex.Tracking.Logistic.Mobile]]", "Evribex.Tracking.Logistic.Mobile.Printing]]");
                        File.WriteAllText(_printerSettingsPath, fileContent);
                    }

                    // PrinterConverter chooses the class for each element; content that parses to
                    // null gives a null list, which is replaced by an empty one below.
                    var printers = JsonConvert.DeserializeObject<List<IPrinter>>(fileContent, new PrinterConverter());
                    // If $type markers remain, the list is serialized again without them, so the
                    // saved form identifies each printer by its PrinterType property instead.
                    if (fileContent.IndexOf("\"$type\":") != -1)
                    {
                        fileContent = JsonConvert.SerializeObject(printers, Formatting.Indented);
                        File.WriteAllText(_printerSettingsPath, fileContent);
                    }
                    return printers ?? new List<IPrinter>();
                }
                catch
                {
                    // The unreadable file is renamed with a yyyyMMddHHmmss UTC suffix, replacing
                    // any file of that name; later reads find no file and return an empty list
                    // until a save writes a new one.
                    if (File.Exists(_printerSettingsPath))
                        File.Move(_printerSettingsPath, $"{_printerSettingsPath}.{DateTime.UtcNow:yyyyMMddHHmmss}", true);
                    return new List<IPrinter>();
                }
            }
        }

        public PrinterSettingsService(
            IStorageService storageService,
            IFormsInteractionService formsInteractionService)
        {
            _interactionService = formsInteractionService;
            _printerSettingsPath = Path.Combine(storageService.GetConfigFolderPath(), "printersettings.config");

            // Seeds a missing file with an empty JSON array, so the first read of Printers parses
            // instead of failing.
            if (!File.Exists(_printerSettingsPath))
            {
                var printersContent = JsonConvert.SerializeObject(new List<IPrinter>());
                File.WriteAllText(_printerSettingsPath, printersContent);
            }
        }

        public bool AddPrinter(IPrinter printer)
        {
            var printers = Printers;

            if(!ValidatePrinter(printers, printer))
                return false;

            // Only one printer stays default: a new default clears the flag on all stored printers
            // first.
            if (printer.IsDefault)
            {
                printers.ForEach(p => p.IsDefault = false);
            }

            printers.Add(printer);
            var fileContent = JsonConvert.SerializeObject(printers, Formatting.Indented);
            File.WriteAllText(_printerSettingsPath, fileContent);
            return true;
        }

        public bool UpdatePrinter(IPrinter printer)
        {
            var printers = Printers;
            // The copy lets the edited printer be left out of validation while printers keeps it
            // for the update; if no Id matches, Remove(null) removes nothing and the printer is
            // checked against every entry.
            var tempPrinterList = new List<IPrinter>(printers);

            // remove printer from list to prevent validation against itself
            var oldPrinter = tempPrinterList.FirstOrDefault(p => p.Id == printer.Id);
            tempPrinterList.Remove(oldPrinter);

            if(!ValidatePrinter(tempPrinterList, printer))
                return false;

            if (printer.IsDefault)
            {
                printers.ForEach(p => p.IsDefault = false);
            }

            // Changes are copied onto the stored instance found by Id rather than replacing it, so
            // the Id must already exist in the file.
            var updatePrinter = printers.FirstOrDefault(p => p.Id == printer.Id);
            updatePrinter.Name = printer.Name;
            updatePrinter.Address = printer.Address;
            updatePrinter.Port = printer.Port;
            updatePrinter.IsDefault = printer.IsDefault;
            updatePrinter.IsZebraPrinter = printer.IsZebraPrinter;

            var fileContent = JsonConvert.SerializeObject(printers, Formatting.Indented);
            File.WriteAllText(_printerSettingsPath, fileContent);

            return true;
        }

        public void DeletePrinter(string id)
        {
            var printers = Printers;
            // An unknown id leaves the file untouched.
            var printer = printers.FirstOrDefault(p => p.Id == id);
            if (printer != null)
            {
                printers.Remove(printer);
                var fileContent = JsonConvert.SerializeObject(printers, Formatting.Indented);
                File.WriteAllText(_printerSettingsPath, fileContent);
            }
        }

        /// <summary>
        /// Works on the list the caller passes: returns the first printer flagged default, else the
        /// first in the list, or null for an empty list.
        /// </summary>
        public IPrinter GetDefaultPrinter(List<IPrinter> printers)
        {
            var printer = printers.FirstOrDefault(p => p.IsDefault);
            if (printer == null)
            {
                printer = printers.FirstOrDefault();
            }

            return printer;
        }

        private bool ValidatePrinter(List<IPrinter> printers, IPrinter printer)
        {
            // Checks run in order and stop at the first failure, so the user sees one message; a
            // TCP printer with an empty name reports the name error even if its address is also
            // invalid.
            if (string.IsNullOrEmpty(printer.Name))
            {
                _interactionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Printer_NameError, Resources.Button_Close, 3000);
                return false;
            }
            if (printer is BluetoothPrinter && string.IsNullOrEmpty(printer.Address))
            {
                _interactionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Printer_SelectionError, Resources.Button_Close, 3000);
                return false;
            }
            if (printer is TcpPrinter && !IsValidIpAddress(printer.Address))
            {
                _interactionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Printer_IpAddressError, Resources.Button_Close, 3000);
                return false;
            }
            // Names and addresses must be unique among the given printers; comparisons are exact
            // and case-sensitive, so "Zebra" and "zebra" count as different names.
            if(printers.Any(p => p.Name == printer.Name))
            {
                _interactionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Printer_NameExistError, Resources.Button_Close, 3000);
                return false;
            }
            // Addresses are compared across both printer kinds, so a TCP printer cannot reuse a
            // Bluetooth printer's address string.
            if (printers.Any(p => p.Address == printer.Address))
            {
                _interactionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Printer_AddressExistError, Resources.Button_Close, 3000);
                return false;
            }

            return true;
        }

        private bool IsValidIpAddress(string ipAddressString)
        {
            if (string.IsNullOrWhiteSpace(ipAddressString))
                return false;

            var splitValues = ipAddressString.Split('.');
            if (splitValues.Length != 4)
                return false;

            return splitValues.All(r => byte.TryParse(r, out _));
        }
    }
}
