/*
 * Four storage location choices, from NotSet (0, the default) to SharedOrUser (3).
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum PersistentDataLocationType
	{
		NotSet,
		User,
		Shared,
		SharedOrUser,
	}
}
