using System;

namespace Repertorio.AudioPlayer
{
    /// <summary>
    /// Plays a sound shipped with the app; OnFinishedPlaying runs when it ends.
    /// </summary>
    public interface IAudioPlayerService
    {
        void Play(string arquivo);

        Action OnFinishedPlaying { get; set; }
    }
}
