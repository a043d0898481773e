namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// This attribute can be used to display fields that have custom getters and/or setters through
    /// a property or a function call in the inspector.
    /// </summary>
    public sealed class GetSetAttribute : PropertyAttribute
    {
        /// <summary>
        /// The name of the property to be called.
        /// </summary>
        public readonly string name;

        /// <summary>
        /// Is the property dirty? (i.e. did it change since the last frame)
        /// </summary>
        public bool dirty;

        /// <summary>
        /// Creates a new <see cref="GetSetAttribute"/> instance.
        /// </summary>
        /// <param name="name">The name of the property or function to call</param>
        public GetSetAttribute(string name)
        {
            // The name is a plain string, so renaming the target member without updating it breaks
            // the link.
            this.name = name;
        }
    }
}
