/*
 * Gives random booleans and ±1 signs, each at about even odds, from Random.value.
 */
using UnityEngine;

namespace Assets.Scripts.Utilities
{
	public static class GameRandom
	{
		public static bool Bool
		{
			get { return Random.value > .5f; }
		}

		public static float Sign
		{
			get { return Random.value > .5f ? -1 : 1; }
		}
	}
}
