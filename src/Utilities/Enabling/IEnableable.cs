namespace Assets.Scripts.Utilities.Enabling
{
    /// <summary>
    /// A target kind of its own for Enabler, which switches it through SetEnabled.
    /// </summary>
    public interface IEnableable
    {
        EnableableOption Option { get; }
        bool IsEnabled { get; }
        void SetEnabled(bool enabled);
    }
}
