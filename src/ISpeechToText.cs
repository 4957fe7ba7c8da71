namespace Repertorio
{
    /// <summary>
    /// Starts listening on the microphone. What was heard comes back on MessagingCenter as "STT",
    /// then "Final" when listening ends.
    /// </summary>
    public interface ISpeechToText
    {
        void StartSpeechToText();
    }

    /// <summary>
    /// The other sender type a platform may use for the "STT" message.
    /// </summary>
    public interface IMessageSender
    {
    }
}
