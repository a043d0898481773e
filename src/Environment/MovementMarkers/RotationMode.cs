namespace Assets.Scripts.Environment.MovementMarkers
{
    // Rotation interpolation between markers; any value other than Squad slerps.
    public enum RotationMode
    {
        Squad,
        Slerp
    }
}
