/*
 * Dictionary keyed by scan mode whose indexer returns null for a missing mode instead of throwing;
 * setting adds or replaces the entry.
 */
using System.Collections.Generic;
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile.Application;

public class DynamicPropertiesOperationDictionary : Dictionary<ScanModes, DynamicPropertiesOperation>
{
    public new DynamicPropertiesOperation this[ScanModes mode]
    {
        get => this.TryGetValue(mode, out var value) ? value : null;
        set => base[mode] = value;
    }
}
