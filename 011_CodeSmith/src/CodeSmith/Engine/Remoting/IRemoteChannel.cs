/*
 * Base channel contract that sends one RemoteMessage; client and host channels extend it.
 */
namespace CodeSmith.Engine.Remoting
{
    public interface IRemoteChannel
    {
        void SendMessage(RemoteMessage message);
    }
}
