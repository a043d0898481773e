/*
 * Declares one public string constant and no other members.
 */
using Assets.Scripts.HorseLibs;

namespace Assets.Scripts.Developer {
	public class StartTimeBenchmarkFinisher : HorseBehaviour
	{
		public const string STBenchmarkKey = "st-benchmark-time";
	}
}
