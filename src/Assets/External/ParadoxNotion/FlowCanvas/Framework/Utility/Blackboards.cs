using NodeCanvas.Framework;

namespace Assets.External.ParadoxNotion.FlowCanvas.Framework.Utility
{
	public static class Blackboards
	{
		/// <summary>
		/// Writes each of the source's variables into the target, adding those it lacks.
		/// </summary>
		public static void CopyTweakableVariables(MirroredBlackboard source, IBlackboard target)
		{
			if (target == null) return;
			foreach (Variable variable in source.tweakables.variables.Values)
			{
				target.SetValue(variable.name, variable.value);
			}
		}
	}
}
