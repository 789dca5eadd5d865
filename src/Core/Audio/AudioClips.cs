namespace Core.Audio
{
    /// <summary>
    /// Names of clips in the AudioManager's clip group that the game plays by name.
    /// </summary>
    public class AudioClips
    {
        public const string BUTTON_POSITIVE = "BUTTON_POSITIVE";
        public const string BONUS_GIFT_COLLECTED = "BONUS_GIFT_COLLECTED";
        public const string FOOTSTEPS = "FOOTSTEPS";
    }
}
