/*
 * Host end of a remote channel, exposing HostProcess and accepting a ready client.
 */
namespace CodeSmith.Engine.Remoting
{
    public interface IHostChannel : IRemoteChannel
    {
        int HostProcess { get; }

        void ClientReady(IClientChannel clientChannel);
    }
}
