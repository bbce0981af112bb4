using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace MysticMayhem
{
    /// <summary>
    /// Plays the sound cues (SoundEffect assets "Audio\name") and one background track at a time
    /// (Song assets, through MediaPlayer). Volumes come from Settings, 0 to 10.
    /// </summary>
    public class SoundManager
    {
        private readonly ContentManager content;
        private readonly Dictionary<string, SoundEffect> cues = new Dictionary<string, SoundEffect>();
        private readonly List<SoundEffectInstance> playing = new List<SoundEffectInstance>();

        public SoundManager(IServiceProvider services)
        {
            content = new ContentManager(services, "Content");
        }

        /// <summary>
        /// Plays a cue once at the current effect volume.
        /// </summary>
        public void PlaySound(string cueName)
        {
            SoundEffect cue;
            if (!cues.TryGetValue(cueName, out cue))
            {
                cue = content.Load<SoundEffect>("Audio\\" + cueName);
                cues.Add(cueName, cue);
            }

            playing.RemoveAll(x => x.State == SoundState.Stopped);
            SoundEffectInstance instance = cue.CreateInstance();
            instance.Volume = Settings.EffectVolume / 10f;
            instance.Play();
            playing.Add(instance);
        }

        /// <summary>
        /// Replaces the background track with the Song at assetPath, repeating.
        /// </summary>
        public void PlayBackgroundSound(string assetPath)
        {
            Song song = content.Load<Song>(assetPath);
            MediaPlayer.IsRepeating = true;
            SetMusicVolume();
            MediaPlayer.Play(song);
        }

        public void SetMusicVolume()
        {
            SetMusicVolume(Settings.MusicVolume);
        }

        /// <summary>
        /// Sets the background volume on the 0 to 10 scale of Settings.MusicVolume.
        /// </summary>
        public void SetMusicVolume(float volume)
        {
            MediaPlayer.Volume = MathHelper.Clamp(volume / 10f, 0f, 1f);
        }

        public void StopBackgroundSounds()
        {
            MediaPlayer.Stop();
        }

        public void StopAllSounds()
        {
            StopBackgroundSounds();
            playing.ForEach(x => x.Stop());
            playing.Clear();
        }
    }
}
