namespace Assets.Scripts.Environment.Interaction.Logic
{
    // What a CountLogic does after it has sent.
    public enum ResetMode
    {
        NEVER_SEND_AGAIN,
        RESET_TO_ZERO,
        SEND_EVERY_TIME
    }
}
