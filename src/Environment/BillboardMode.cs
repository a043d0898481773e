namespace Assets.Scripts.Environment
{
	// The axis a Billboard locks while it turns toward the camera.
	public enum BillboardMode
	{
		X_AXIS,
		Y_AXIS,
		Z_AXIS,
		ALL_AXIS
	}
}
