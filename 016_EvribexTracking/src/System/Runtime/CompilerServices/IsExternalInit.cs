/*
 * Supplies the marker type that init accessors and records need on frameworks that lack it.
 */
namespace System.Runtime.CompilerServices
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal record IsExternalInit
    {
    }
}
