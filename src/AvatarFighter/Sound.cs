using Microsoft.Xna.Framework.Audio;

namespace AvatarFighter
{
    public static class Sound
    {
        public static void Initialize() { }
        public static void Update() { }
        public static void Play(Sounds s) { }
        public static void PlayMusic(Sounds s) { }
        public static void StopMusic(AudioStopOptions o) { }
        public static void PauseMusic() { }
        public static void ResumeMusic() { }
        public static void Shutdown() { }
    }
}
