namespace Assets.Scripts.GameTime
{
  /// <summary>
  /// How a GUI scene closes: HOLD on button release, TOGGLE on a second press.
  /// </summary>
  public enum SwitchMode
  {
    HOLD,
    TOGGLE
  }
}
