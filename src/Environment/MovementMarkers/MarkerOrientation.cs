namespace Assets.Scripts.Environment.MovementMarkers
{
    // Marker: each marker's own rotation. FollowPath: look toward the next marker.
    public enum MarkerOrientation
    {
        Marker,
        FollowPath
    }
}
