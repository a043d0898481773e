using UnityEngine;

namespace Assets.Scripts.Options.Definitions
{
    /// <summary>
    /// Option asset: the Options store keys its value by the asset and starts it at defaultValue.
    /// </summary>
    public abstract class OptionDefinition<T> : ScriptableObject
    {
        [SerializeField] private T defaultValue;
        public T DefaultValue => defaultValue;
    }
}
