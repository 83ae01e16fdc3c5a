/*
 * Finds a licensing exception by checking the given exception and then each InnerException in
 * turn. It returns the first one whose exact type is DidNotAcceptTrialException,
 * FeatureNotAllowedException or NoLicenseException.
 */
using System;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine.Utility;

public static class ExceptionHelper
{
    public static bool IsLicenseException(Exception ex)
    {
        return GetLicenseException(ex) != null;
    }

    public static Exception GetLicenseException(Exception ex)
    {
        if (ex == null)
            return null;

        var currentException = ex.GetType();
        // The type comparison is exact, so subclasses of these three types are not matched.
        if (currentException == typeof(DidNotAcceptTrialException) || currentException == typeof(FeatureNotAllowedException) || currentException == typeof(NoLicenseException))
            return ex;

        var inner = ex.InnerException;

        while (inner != null)
        {
            currentException = inner.GetType();
            if (currentException == typeof(DidNotAcceptTrialException) || currentException == typeof(FeatureNotAllowedException) || currentException == typeof(NoLicenseException))
                return inner;

            inner = inner.InnerException;
        }

        return null;
    }
}
