/*
 * Declares the handler signature for events carrying MessageEventArgs.
 */
namespace CodeSmith.Engine {
    public delegate void MessageEventHandler(object sender, MessageEventArgs e);
}
