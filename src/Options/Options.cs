using System;
using System.Collections.Generic;
using Assets.Scripts.Options.Definitions;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Options
{
    /// <summary>
    /// Runtime store of the user options, one Option per definition asset, starting at its default.
    /// </summary>
    public static class Options
    {
        private static readonly Dictionary<Object, object> options = new Dictionary<Object, object>();

        public static Option<T> GetOption<T>(OptionDefinition<T> definition)
        {
            if (!options.TryGetValue(definition, out object option))
            {
                options[definition] = option = new Option<T>(definition.DefaultValue);
            }
            return (Option<T>) option;
        }

        /// <summary>
        /// Calls the listener now with the current value, then on every change.
        /// </summary>
        public static void AddListener<T>(OptionDefinition<T> definition, Action<T> onChange)
        {
            Option<T> option = GetOption(definition);
            option.Changed += onChange;
            onChange(option.Value);
        }
    }
}
