using System;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Marks code that still works but is due to be replaced.
    /// </summary>
    public class NearObsoleteAttribute : Attribute
    {
        public string Reason { get; }

        public NearObsoleteAttribute(string reason)
        {
            Reason = reason;
        }
    }
}
