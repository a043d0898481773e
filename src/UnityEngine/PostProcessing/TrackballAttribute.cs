namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// This attribute can be used on Vector4 parameters to display a trackball in the inspector.
    /// </summary>
    public sealed class TrackballAttribute : PropertyAttribute
    {
        /// <summary>
        /// The name of the method to be called to draw the trackball wheel.
        /// </summary>
        public readonly string method;

        /// <summary>
        /// Creates a new <see cref="TrackballAttribute"/> instance.
        /// </summary>
        /// <param name="method">The name of the method to be called to draw the trackball wheel</param>
        public TrackballAttribute(string method)
        {
            // This is a method name held as a string, so it must be kept in step with the drawing
            // method's actual name.
            this.method = method;
        }
    }
}
