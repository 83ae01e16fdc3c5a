/*
 * Contract exposing a PurchaseUrl string that can be read and written.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	internal interface IPurchaseLimit
	{
		String PurchaseUrl { get; set; }
	}
}
