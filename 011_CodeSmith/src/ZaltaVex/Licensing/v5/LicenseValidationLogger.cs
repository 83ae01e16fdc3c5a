/*
 * Callback receiving a SecureLicenseContext and a diagnostic report string.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	internal delegate void LicenseValidationLogger(SecureLicenseContext context, String diagnosticReport);
}
