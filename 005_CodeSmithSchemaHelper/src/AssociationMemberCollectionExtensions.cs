/*
 * Extension method that builds a new Entity from an association member's table each time it is
 * called.
 */
using System.Diagnostics.CodeAnalysis;
using SchemaExplorer;

namespace CodeSmith.SchemaHelper
{
	public static class AssociationMemberCollectionExtensions
	{
		public static Entity AssociationEntity(this AssociationMember member)
		{
			return new Entity(member.Table);
		}
	}
}
