/*
 * Defines a custom attribute holding one description string, set once in its constructor and
 * returned unchanged by GetDescription.
 */
using System;

namespace Assets.Scripts.Inspector
{

    public class MonoDocAttribute : Attribute
    {
        private String description;
        
        public MonoDocAttribute(String description)
        {
            this.description = description;
        }

        public String GetDescription()
        {
            return description;
        }
    }

}
