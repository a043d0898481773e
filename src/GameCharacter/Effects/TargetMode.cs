namespace Assets.Scripts.GameCharacter.Effects
{
    /// <summary>
    /// The kind of look target LookManager holds.
    /// </summary>
    public enum TargetMode
    {
        Direction,
        RelativeDirection,
        Position,
        Transform
    }
}
