namespace Assets.Scripts.Utilities.Enabling
{
    /// <summary>
    /// Per-target Enabler setting; nothing reads it yet.
    /// </summary>
    public enum EnableableOption
    {
        Default
    }
}
