namespace Ionic
{
    /// <summary>
    /// NONE is zero, the value of a conjunction left unset.
    /// </summary>
    internal enum LogicalConjunction { NONE, AND, OR, XOR }; // be careful adding to this list.
}
