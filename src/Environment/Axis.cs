namespace Assets.Scripts.Environment
{
	// Used as a Vector3 index, so the values must stay 0, 1, 2.
	public enum Axis
	{
		X = 0,
		Y = 1,
		Z = 2
	}
}
