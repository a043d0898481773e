/*
 * A sub-spell that does nothing: it accepts every cast without calling the base, so no begin audio
 * plays and it never reports itself active.
 */
namespace Assets.Scripts.Spells.SubSpells
{
	public class NullSpell : SubSpell
	{
		protected override bool CastBegin()
		{
			return true;
		}

		public override void CastContinue()
		{
		}

		public override void CastEnd()
		{
		}


		#region Editor

		protected override object GetEditorPropertyFilter()
		{
			return new
			{
			};
		}

		#endregion
	}
}
