/*
 * Whether a loop runs a fixed or a random count.
 */
namespace Assets.Scripts.Environment.Interaction.Logic
{
    public enum LoopCount
    {
        FIXED,
        RANDOM
    }
}
