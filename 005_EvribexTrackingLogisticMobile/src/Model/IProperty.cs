namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// A named value attached to an entity, an event or a document.
    /// </summary>
    public interface IProperty
    {
        string Name { get; }

        string Value { get; set; }
    }

    /// <summary>
    /// An object that nothing refers to any more can be removed.
    /// </summary>
    public interface ICanBeOrphaned
    {
        bool Orphaned { get; }
    }
}
