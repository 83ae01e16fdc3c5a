/*
 * Flags enum; Always equals 3, the union of both cancellation cases.
 */
using System;

namespace CodeSmith.Core.Threading
{
	[Flags]
	internal enum CallToPostExecute
	{
		Never = 0x00, 

		WhenWorkItemCanceled = 0x01, 

		WhenWorkItemNotCanceled = 0x02, 

		Always = WhenWorkItemCanceled | WhenWorkItemNotCanceled 
	}
}
