namespace Assets.Scripts.GameAudio
{
	/// <summary>
	/// When RandomAudioClipPlayer plays its next clip.
	/// </summary>
	public enum PlayMode
	{
		SCRIPT_CONTROLLED,
		AFTER_X_SECONDS,
		WHEN_CLIP_ENDS
	}
}
