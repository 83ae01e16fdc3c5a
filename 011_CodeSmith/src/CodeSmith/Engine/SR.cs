/*
 * Holds one shared resource localizer for the engine's resource set. Static helpers use it to
 * fetch formatted strings and to localize objects or controls, and each helper passes true as the
 * boolean second argument.
 */
using System.Text;
using System.Windows.Forms;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine
{
	internal sealed class SR
	{
		private static readonly ResourceLocalizer _sr = new ResourceLocalizer("CodeSmith.Engine.Properties.Resources");

		/// <summary>
		/// The private constructor prevents instances, so callers use only the static members.
		/// </summary>
		private SR() {}

		public static ResourceLocalizer Resources
		{
			get
			{
				return _sr;
			}
		}

		public static string GetString(string name, params object[] args)
		{
			return _sr.GetString(name, true, args);
		}

		public static void LocalizeObject(object root, bool includeChildren, params object[] args)
		{
			_sr.LocalizeObject(root, true, includeChildren, args);
		}

		public static void LocalizeControl(System.Windows.Forms.Control root, bool includeChildren, params object[] args)
		{
			_sr.LocalizeControl(root, true, includeChildren, args);
		}
	}
}
