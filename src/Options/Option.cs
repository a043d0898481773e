using System;

namespace Assets.Scripts.Options
{
    /// <summary>
    /// Live value of a user option; setting it notifies the listeners.
    /// </summary>
    public class Option<T>
    {
        private T value;

        public event Action<T> Changed;

        public Option(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                Changed?.Invoke(value);
            }
        }
    }
}
