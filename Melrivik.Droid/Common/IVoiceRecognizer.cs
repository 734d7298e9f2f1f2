namespace Melrivik.Droid.Common
{
    /// <summary>
    /// Interface for android voice assistance
    /// </summary>
    public interface IVoiceRecognizer
    {
        /// <summary>
        /// Receives the text recognised from speech input.
        /// </summary>
        void SpokenText(string spokenText);
    }
}
