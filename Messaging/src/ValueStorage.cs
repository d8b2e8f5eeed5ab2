namespace Messaging
{
    /// <summary>A value a message receiver writes back for the sender to read; ValueSet tells that it was written.</summary>
    public class ValueStorage<T>
    {
        private T _value;

        public T Value
        {
            get { return _value; }
            set { _value = value; ValueSet = true; }
        }

        public bool ValueSet { get; private set; }
    }
}
