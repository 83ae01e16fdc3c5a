/*
 * Registers IPC server channels for remoting that use a binary formatter at the Full type-filter
 * level and grant access to the current Windows user.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace CodeSmith.Engine.Remoting
{
	public static class RemotingHelper
	{
		public static IpcServerChannel RegisterIpcChannel()
		{
			// Uses the same GUID-hash hex port naming as RemoteProcessBase.
			string portName = Guid.NewGuid().GetHashCode().ToString("x");

			return RegisterIpcChannel(portName);
		}

		public static IpcServerChannel RegisterIpcChannel(string portName)
		{
			var serverProv = new BinaryServerFormatterSinkProvider();
			serverProv.TypeFilterLevel = TypeFilterLevel.Full;

			string currentUser;
			using (var identity = WindowsIdentity.GetCurrent())
			{
				currentUser = identity.Name;
			}

			var properties = new Hashtable();
			properties["name"] = null;
			properties["portName"] = portName;
			properties["authorizedGroup"] = currentUser;

			var channel = new IpcServerChannel(properties, serverProv);

			// The false argument registers the channel without requesting security.
			ChannelServices.RegisterChannel(channel, false);

			return channel;
		}
	}
}
