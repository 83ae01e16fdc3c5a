using ZaltaVex.Licensing.v5;
using System;

namespace CodeSmith.Engine.Utility
{
	public static class ExceptionHelper
	{
		/// <summary>
		/// Determines whether [is license exception] [the specified ex].
		/// </summary>
		/// <param name="ex">The ex.</param>
		/// <returns><c>true</c> if [is license exception] [the specified ex]; otherwise, <c>false</c>.</returns>
		public static bool IsLicenseException(Exception ex)
		{
			if (ex == null)
				return false;

			// Only exact types are matched, on the exception and its direct inner exception;
			// subclasses and more deeply nested licensing exceptions return false.
			var type = ex.GetType();
			if (type == typeof(DidNotAcceptTrialException) || type == typeof(FeatureNotAllowedException) || type == typeof(NoLicenseException))
				return true;

			if (ex.InnerException != null)
			{
				type = ex.InnerException.GetType();
				if (type == typeof(DidNotAcceptTrialException) || type == typeof(FeatureNotAllowedException) || type == typeof(NoLicenseException))
					return true;
			}

			return false;
		}
	}
}
