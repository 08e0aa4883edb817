/*
 * Wraps one XNA SoundEffectInstance made from a SoundEffect so a caller can start, pause, resume,
 * stop and adjust a single playback. Each member first checks that the instance exists and is not
 * disposed. After Remove, or if the constructor failed to make an instance, calls do nothing and
 * getters return 0. Play starts only from the stopped state and resumes from paused. The Volume,
 * Pitch and Pan properties clamp their input to the ranges XNA accepts.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;


namespace PingPong
{
    public class Sound
    {
        private string filename;
        public SoundState state;

        private SoundEffectInstance instance;
        private SoundEffect effect;

        private float distance;

        /// <summary>
        /// Any exception here, such as one from a null effect, is swallowed and leaves instance
        /// null, so the object becomes a silent no-op. The private filename is stored but never
        /// read within this class.
        /// </summary>
        public Sound(string filename, SoundEffect effect)
        {
            try
            {
                this.filename = filename;
                this.effect = effect;
                instance = effect.CreateInstance();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stops and disposes the instance, then drops it, so IsDisposed becomes true and every
        /// later call is ignored. A second call finds a null instance and does nothing.
        /// </summary>
        public void Remove()
        {
            if (instance != null)
            {
                if (!instance.IsDisposed)
                {
                    instance.Stop();
                    instance.Dispose();
                    instance = null;
                }
            }
        }

        /// <summary>
        /// Starts the sound only when it is stopped, resumes it when paused, and does nothing while
        /// it is already playing. The volume, pitch and pan arguments apply only on the stopped
        /// path, so a resumed sound keeps its earlier settings.
        /// </summary>
        public void Play(bool loop, float volume, float pitch, float pan)
        {
            if (instance != null)
            {
                if (!instance.IsDisposed)
                {
                    if (instance.State == SoundState.Stopped)
                    {
                        // XNA throws if IsLooped is set after the instance has first played, so a
                        // sound that is to loop from now on gets a fresh instance of its effect.
                        if (loop && !instance.IsLooped)
                        {
                            instance.Dispose();
                            instance = effect.CreateInstance();
                        }
                        // These values go straight to the instance, without the clamping done by
                        // the Volume, Pitch and Pan properties.
                        instance.Volume = volume;
                        instance.Pitch = pitch;
                        instance.Pan = pan;
                        // A false loop argument does not clear IsLooped, so an instance made
                        // looping earlier keeps looping on later plays.
                        if (loop)
                        {
                            if (!instance.IsLooped)
                            {
                                // The flag is only written on the fresh instance made above.
                                instance.IsLooped = true;
                            }
                        }
                        instance.Play();
                    }
                    else if (instance.State == SoundState.Paused)
                    {
                        instance.Resume();
                    }
                }
            }
        }

        public void Pause()
        {
            if (instance != null)
            {
                if (!instance.IsDisposed)
                {
                    if (instance.State == SoundState.Playing)
                    {
                        instance.Pause();
                    }
                }
            }
        }

        public void Resume()
        {
            if (instance != null)
            {
                if (!instance.IsDisposed)
                {
                    if (instance.State == SoundState.Paused)
                    {
                        instance.Resume();
                    }
                }
            }
        }

        public void Stop()
        {
            if (instance != null)
            {
                if (!instance.IsDisposed)
                {
                    if (instance.State == SoundState.Playing || instance.State == SoundState.Paused)
                    {
                        instance.Stop();
                    }
                }
            }
        }

        public float Volume
        {
            get 
            {
                if (instance != null)
                {
                    if (!instance.IsDisposed)
                    {
                        return instance.Volume;
                    }
                }

                // A missing or disposed instance reads as 0, the same as silence.
                return 0.0f;
            }
            set 
            {
                if (instance != null)
                {
                    if (!instance.IsDisposed)
                    {
                        // Zero or below mutes the sound and pauses it. Any positive value resumes,
                        // and values above 1 are cut to 1; for example, 1.5 sets 1.0 and 0.4 sets
                        // 0.4.
                        if (value <= 0.0f)
                        {
                            instance.Volume = 0.0f;
                            instance.Pause();
                        }
                        else if (value > 1.0f)
                        {
                            instance.Volume = 1.0f;
                            instance.Resume();
                        }
                        else
                        {
                            instance.Volume = value;
                            instance.Resume();
                        }
                    }
                }
            }
        }

        public float Pitch
        {
            get 
            {
                if (instance != null)
                {
                    if (!instance.IsDisposed)
                    {
                        return instance.Pitch;
                    }
                }

                return 0.0f;
            }
            set 
            {
                if (instance != null)
                {
                    if (!instance.IsDisposed)
                    {
                        // Clamped to the range -1 to 1; for example, -2 becomes -1 and 0.5 stays
                        // 0.5.
                        if (value < -1.0f)
                        {
                            instance.Pitch = -1.0f;
                        }
                        else if (value > 1.0f)
                        {
                            instance.Pitch = 1.0f;
                        }
                        else
                        {
                            instance.Pitch = value;
                        }
                    }
                }
            }
        }

        public float Pan
        {
            get 
            {
                if (instance != null)
                {
                    if (!instance.IsDisposed)
                    {
                        return instance.Pan;
                    }
                }

                return 0.0f;
            }
            set 
            {
                if (instance != null)
                {
                    if (!instance.IsDisposed)
                    {
                        // Clamped like Pitch: -1 is full left, 1 is full right and 0 is centre.
                        if (value < -1.0f)
                        {
                            instance.Pan = -1.0f;
                        }
                        else if (value > 1.0f)
                        {
                            instance.Pan = 1.0f;
                        }
                        else
                        {
                            instance.Pan = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// False when the instance is gone, paused or stopped.
        /// </summary>
        public bool Playing
        {
            get 
            {
                return instance != null && !instance.IsDisposed && instance.State == SoundState.Playing;
            }
        }

        /// <summary>
        /// True both after Remove and when the constructor never made an instance.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return instance == null || instance.IsDisposed;
            }
        }
    }
}
