/*
 * Handler signature pairing a sender with ChangeEventArgs, the type of IChange.Changed.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	internal delegate void ChangeEventHandler(Object sender, ChangeEventArgs e);
}
