/*
 * Contract exposing a read-only server collection and a settable retry count.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	internal interface IServerLimit
	{
		UriCollection Servers
		{
			get;
		}

		Int32 ServerRetries
		{
			get;
			set;
		}
	}
}
