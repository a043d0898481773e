/*
 * The phases of a gallop: idle, speeding up or slowing down.
 */
namespace Assets.Scripts.Player.Movement
{
	public enum GallopState
	{
		Idle,
		Accelerating,
		Decelerating
	}
}
