namespace Assets.Scripts.Utilities.HorseTags
{
    // Names of the built-in tag assets.
    public enum HorseTagEnum
    {
        DEVELOPER_TARGET_LOCK
    }
}
