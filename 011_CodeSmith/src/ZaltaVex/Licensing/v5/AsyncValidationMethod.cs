/*
 * Delegate shape for validation taking a context, an error-report switch and arguments, returning
 * a ValidationResult.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	internal delegate ValidationResult AsyncValidationMethod(SecureLicenseContext context, Boolean reportError, Object[] args);
}
