using System;

namespace Assets.Scripts.Environment.Interaction
{
    /// <summary>
    /// Marks an event as the default action for the component.
    /// </summary>
    public class DefaultEventActionAttribute : Attribute
    {
        
    }
}
