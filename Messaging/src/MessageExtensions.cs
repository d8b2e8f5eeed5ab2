namespace Messaging
{
    public static class MessageExtensions
    {
        /// <summary>Sends the message on the bus: message.SendMessage() is MessageBus.Send(message).</summary>
        public static void SendMessage<T>(this T message) => MessageBus.Send(message);
    }
}
