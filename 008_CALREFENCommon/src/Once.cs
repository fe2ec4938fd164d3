/*
 * Yields its initial value on the first read of Value and the opposite on every later read until
 * Reset; the implicit bool conversion reads Value, so it uses up that first read too.
 */
namespace CALREFEN.Common
{
    public sealed class Once
    {
        private bool _value;
        private readonly bool _initialValue;

        public Once()
            : this(true)
        {
        }

        public Once(bool initialValue)
        {
            _initialValue = initialValue;
            _value = initialValue;
        }

        public void Reset()
        {
            _value = _initialValue;
        }

        public bool Value
        {
            get
            {
                try
                {
                    return _value;
                }
                finally
                {
                    // Runs after the return value is captured, so the caller still sees the old
                    // value.
                    _value = !_initialValue;
                }
            }
        }

        public static implicit operator bool(Once once)
        {
            return once.Value;
        }
    }
}
