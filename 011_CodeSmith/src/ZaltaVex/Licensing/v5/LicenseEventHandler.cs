/*
 * Handler signature pairing a sender with LicenseEventArgs for license events.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	internal delegate void LicenseEventHandler(Object sender, LicenseEventArgs e);
}
