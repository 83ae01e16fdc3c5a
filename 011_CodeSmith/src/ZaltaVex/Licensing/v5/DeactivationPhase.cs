/*
 * Two deactivation phases, CheckPermission valued 0 and Commit valued 1.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum DeactivationPhase
	{
		CheckPermission,
		Commit,
	}
}
