using Microsoft.Xna.Framework.Audio;

namespace AvatarFighter
{
    /// <summary>
    /// Plays the game's XACT cues; each cue is named after its Sounds member. The music cue that
    /// is playing is kept in Game1.music, so callers can tell whether a track is on.
    /// </summary>
    public static class Sound
    {
        static AudioEngine engine;
        static WaveBank waveBank;
        static SoundBank soundBank;

        public static void Initialize()
        {
            engine = new AudioEngine("Content/audio/Game.xgs");
            waveBank = new WaveBank(engine, "Content/audio/Waves.xwb");
            soundBank = new SoundBank(engine, "Content/audio/Sounds.xsb");
        }

        public static void Update()
        {
            engine.Update();
        }

        /// <summary>
        /// A sound effect plays only while SOUND FX is on.
        /// </summary>
        public static void Play(Sounds s)
        {
            if (Game1.sfxEnabled)
                soundBank.PlayCue(s.ToString());
        }

        /// <summary>
        /// Replaces the playing track. With MUSIC off nothing plays and Game1.music stays as it was.
        /// </summary>
        public static void PlayMusic(Sounds s)
        {
            if (!Game1.musicEnabled)
                return;
            if (Game1.music != null)
                Game1.music.Stop(AudioStopOptions.Immediate);
            Game1.music = soundBank.GetCue(s.ToString());
            Game1.music.Play();
        }

        /// <summary>
        /// Stops the track and clears Game1.music, so the next menu or fight starts its own.
        /// </summary>
        public static void StopMusic(AudioStopOptions options)
        {
            if (Game1.music != null)
            {
                Game1.music.Stop(options);
                Game1.music = null;
            }
        }

        public static void PauseMusic()
        {
            if (Game1.music != null)
                Game1.music.Pause();
        }

        public static void ResumeMusic()
        {
            if (Game1.music != null && Game1.music.IsPaused)
                Game1.music.Resume();
        }

        public static void Shutdown()
        {
            StopMusic(AudioStopOptions.Immediate);
            soundBank.Dispose();
            waveBank.Dispose();
            engine.Dispose();
        }
    }
}
