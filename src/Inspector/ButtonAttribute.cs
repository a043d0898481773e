using System;

namespace Assets.Scripts.Inspector
{
    /// <summary>
    /// Editor button that invokes the method, shown while the C# expression in SelfConditional
    /// holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public string Label { get; }
        public string SelfConditional { get; set; }

        public ButtonAttribute(string label)
        {
            Label = label;
        }
    }
}
