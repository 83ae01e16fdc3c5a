/*
 * Client end of a remote channel, adding attach notification and shutdown.
 */
namespace CodeSmith.Engine.Remoting
{
    public interface IClientChannel : IRemoteChannel
    {
        void OnAttached();

        void ShutDown();
    }
}
