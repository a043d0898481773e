namespace Assets.Scripts.GameCharacter.Vitals
{
    /// <summary>
    /// How DamageTypeFilter treats its selected types.
    /// </summary>
    public enum FilterMode
    {
        ALLOW_EXCEPT_SELECTED,
        ONLY_ALLOW_SELECTED
    }
}
