// Stand-in for Datalogic's decode SDK (a scanner device): its symbologies, and the scan engine's barcode manager,
// which the host makes read a code through BarcodeManager.Simulate.
using System;
using System.Collections.Generic;

namespace Com.Datalogic.Decode
{
    /// <summary>
    /// The real Datalogic decode SDK reads codes from the scan engine. In this stub no engine
    /// exists: reads come only from BarcodeManager.Simulate, which hands a new DecodeResult to each
    /// manager not yet released, synchronously on the caller's thread.
    /// </summary>
    public sealed class Symbology
    {
        public static readonly Symbology Aztec = new Symbology("AZTEC");
        public static readonly Symbology Codabar = new Symbology("CODABAR");
        public static readonly Symbology Code128 = new Symbology("CODE128");
        public static readonly Symbology Code32 = new Symbology("CODE32");
        public static readonly Symbology Code39 = new Symbology("CODE39");
        public static readonly Symbology Code93 = new Symbology("CODE93");
        public static readonly Symbology Datamatrix = new Symbology("DATAMATRIX");
        public static readonly Symbology Dotcode = new Symbology("DOTCODE");
        public static readonly Symbology Gs114 = new Symbology("GS114");
        public static readonly Symbology Interleaved25 = new Symbology("INTERLEAVED25");
        public static readonly Symbology Maxicode = new Symbology("MAXICODE");
        public static readonly Symbology Micropdf417 = new Symbology("MICROPDF417");
        public static readonly Symbology Msi = new Symbology("MSI");
        public static readonly Symbology Pdf417 = new Symbology("PDF417");
        public static readonly Symbology Postal4state = new Symbology("POSTAL4STATE");
        public static readonly Symbology PostalAustralian = new Symbology("POSTALAUSTRALIAN");
        public static readonly Symbology PostalJapan = new Symbology("POSTALJAPAN");
        public static readonly Symbology PostalPlanet = new Symbology("POSTALPLANET");
        public static readonly Symbology PostalPostnet = new Symbology("POSTALPOSTNET");
        public static readonly Symbology Qrcode = new Symbology("QRCODE");
        public static readonly Symbology Upce = new Symbology("UPCE");

        private readonly string name;

        private Symbology(string name) => this.name = name;

        public override string ToString() => name;
    }

    public class DecodeResult
    {
        public string Text { get; set; }
        public Symbology Symbology { get; set; }
    }

    /// <summary>
    /// The engine's decoder: each manager that the app holds hears every read until it is released.
    /// </summary>
    public class BarcodeManager
    {
        private static readonly List<BarcodeManager> active = new List<BarcodeManager>();

        public BarcodeManager()
        {
            lock (active) active.Add(this);
        }

        public event Action<DecodeResult> Read;

        public void Release()
        {
            lock (active) active.Remove(this);
        }

        public static void Simulate(string text, Symbology symbology)
        {
            List<BarcodeManager> listeners;
            lock (active) listeners = new List<BarcodeManager>(active);
            foreach (var manager in listeners) manager.Read?.Invoke(new DecodeResult { Text = text, Symbology = symbology });
        }
    }
}
