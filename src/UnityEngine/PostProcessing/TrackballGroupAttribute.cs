namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// This attribute can be used on Vector4 parameters to group multiple trackballs together in the
    /// inspector.
    /// </summary>
    public sealed class TrackballGroupAttribute : PropertyAttribute
    {
    }
}
