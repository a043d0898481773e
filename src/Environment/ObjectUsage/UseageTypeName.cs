namespace Assets.Scripts.Environment.ObjectUsage
{
    // Selects the usage logic of a UseableObject (see UseageTypeNameExtensions).
    public enum UseageTypeName
    {
        TAP,
        TOGGLE,
        AUTO_USE
    }
}
