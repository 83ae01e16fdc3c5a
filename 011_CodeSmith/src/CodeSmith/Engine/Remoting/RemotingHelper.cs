/*
 * Creates and registers server IPC remoting channels using a binary formatter with the full type
 * filter level. The named port accepts exclusive use and authorizes the current Windows identity's
 * name as its group; under Mono a different constructor is used so the channel gets an empty name.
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
    /// <summary>
    /// The port name is the hex form of a new GUID's hash code.
    /// </summary>
    public static IpcServerChannel RegisterIpcChannel()
    {
      string uri = Guid.NewGuid().GetHashCode().ToString("x");
      return RegisterIpcChannel(uri);
    }

    public static IpcServerChannel RegisterIpcChannel(string portName)
    {
      // TypeFilterLevel.Full lets the formatter deserialize any serializable type, including the
      // marshaled host and client objects.
      BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider {TypeFilterLevel = TypeFilterLevel.Full};

      IDictionary properties = new Hashtable();
      properties["name"] = string.Empty;
      properties["portName"] = portName;
      properties["exclusiveAddressUse"] = true;
      using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
        properties["authorizedGroup"] = identity.Name;

      // Under Mono the unix IPC channel takes its name from this other constructor only (else it
      // is "unix", the name of the client channel that a process may register already).
      if (Type.GetType("Mono.Runtime") != null)
      {
        IpcServerChannel unixChannel = new IpcServerChannel(string.Empty, portName, sinkProvider);
        ChannelServices.RegisterChannel(unixChannel, false);
        return unixChannel;
      }

      IpcServerChannel chanel = new IpcServerChannel(properties, sinkProvider);
      // Registration happens before the channel is returned, so callers can build URIs from it at
      // once.
      ChannelServices.RegisterChannel(chanel, false);

      return chanel;
    }
  }
}
