namespace Messaging
{
    /// <summary>A value a message receiver writes back for the sender to read.</summary>
    public class ValueStorage<T>
    {
        public T Value { get; set; }
    }
}
