/*
 * Handler signature pairing a sender with CollectionEventArgs for collection events.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	internal delegate void CollectionEventHandler(Object sender, CollectionEventArgs e);
}
