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

        // Volatile: the sender may spin on ValueSet while another thread answers.
        private volatile bool _valueSet;

        public bool ValueSet
        {
            get { return _valueSet; }
            private set { _valueSet = value; }
        }
    }
}
