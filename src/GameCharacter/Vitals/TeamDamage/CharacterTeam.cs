namespace Assets.Scripts.GameCharacter.Vitals.TeamDamage
{
    /// <summary>
    /// Team identities for friend/foe strike filtering.
    /// </summary>
    public enum CharacterTeam
    {
        PLAYER,
        AI_ENEMY
    }
}
