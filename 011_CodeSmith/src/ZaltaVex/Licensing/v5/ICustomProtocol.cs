/*
 * Contract for a URI scheme handler that tests a Uri and supplies its resource as a Stream.
 */
using System;
using System.IO;

namespace ZaltaVex.Licensing.v5
{
	internal interface ICustomProtocol
	{
		Boolean Navigate { get; }
		String Scheme { get; }
		Boolean CanProcessUri(Uri uri);
		Stream GetResourceStream(Uri uri);
	}
}
