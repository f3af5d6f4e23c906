namespace Evribex.Tracking.Logistic.Jalberex
{
    /// <summary>
    /// The packaging level digit of a Jalberex spare-part code.
    /// </summary>
    public enum JalberexUnitTypeLevel : byte
    {
        Undefined = 0,
        SparePart = 1,
        Box1 = 2,
        Box2 = 3,
        Pallet = 4
    }
}
