/*
 * Enum that chooses add-only (0) or add-or-update behaviour.
 */
namespace Ionic.Zip
{
    internal enum AddOrUpdateAction
    {
        AddOnly = 0,
        AddOrUpdate
    }
}
