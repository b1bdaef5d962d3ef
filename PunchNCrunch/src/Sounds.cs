/*
 * Static front end to the sound engine: Load runs a resource script whose variables map names to
 * sound objects or arrays, and Get looks them up, picking a random element from arrays. Volume
 * properties write to the Sound and Music channels. Fades are queued in a shared action manager
 * that only advances when Update is called each frame. Load must precede Get, since variables is
 * unset until then.
 */
using System;

using Purple;
using Purple.Graphics;
using Purple.Scripting;
using Purple.Scripting.Resource;
using Purple.Sound;
using Purple.Actions;

namespace PunchNCrunch
{
    public class Sounds
    {
        static SoundEngine engine;
        static ActionManager soundActionManager = new ActionManager();
        static Variables variables;

        public static float SoundVolume
        {
            get { return SoundEngine.Instance["Sound"].Volume; }
            set { SoundEngine.Instance["Sound"].Volume = value; }
        }

        public static float MusicVolume
        {
            get { return SoundEngine.Instance["Music"].Volume; }
            set
            {
                // After the channel change, MenuMusic's own volume is set back to 1.
                SoundEngine.Instance["Music"].Volume = value;
                Get("MenuMusic").Volume = 1;
            }
        }

        public static void Init()
        {
            engine = SoundEngine.Instance;
        }

        public static void Load(string fileName)
        {
            ResourceParser parser = new ResourceParser();
            parser.LoadFile(fileName);
            variables = parser.Execute();
            // Self-assignment re-runs the GameData volume setters after the script has loaded.
            GameData.SoundVolume = GameData.SoundVolume;
            GameData.MusicVolume = GameData.MusicVolume;
        }

        public static ISoundObject Get(string name)
        {
            object obj = variables[name];
            if (obj is ISoundObject[])
            {
                ISoundObject[] objs = (ISoundObject[])obj;
                // Random index in [0, Length), so each array entry is equally likely.
                return objs[GameData.Random.Next(objs.Length)];
            }
            else
            {
                return (ISoundObject)obj;
            }
        }

        public static ISoundObject[] GetArray(string name)
        {
            return (ISoundObject[])variables[name];
        }

        public static void Close()
        {
            if (engine != null)
                engine.Close();
        }

        public static void FadeIn(string sound)
        {
            ISoundObject obj = Sounds.Get(sound);
            FadeIn(obj);
        }

        public static void FadeOut(string sound)
        {
            ISoundObject obj = Sounds.Get(sound);
            FadeOut(obj);
        }

        /// <summary>
        /// Records the sound as current music; if silent, a 2-second fade-in is queued, otherwise
        /// any fade-out on it is turned into a fade back up.
        /// </summary>
        public static void FadeIn(ISoundObject sound)
        {
            GameData.CurrentMusic = sound;
            if (!sound.IsPlaying())
                soundActionManager.Add(VolumeFade.FadeIn(sound, 2));
            else
                RemoveFadingOut(sound);
        }

        /// <summary>
        /// Fades ending below 0.01 count as fade-outs; each is reversed from its end volume up to 1
        /// and no longer stops the sound. Returns false in every case.
        /// </summary>
        private static bool RemoveFadingOut(ISoundObject sound)
        {
            for (int i = 0; i < soundActionManager.Count; i++)
            {
                VolumeFade fade = (soundActionManager[i] as VolumeFade);
                if (fade != null && fade.SoundObject == sound && fade.EndVolume < 0.01f)
                {
                    fade.StartVolume = fade.EndVolume;
                    fade.EndVolume = 1;
                    fade.StopSound = false;
                }
            }
            return false;
        }

        /// <summary>
        /// Null or silent sounds are ignored; otherwise a 2-second fade-out is queued.
        /// </summary>
        public static void FadeOut(ISoundObject sound)
        {
            if (sound != null && sound.IsPlaying())
                soundActionManager.Add(VolumeFade.FadeOut(sound, 2));
        }

        public static void Update(float deltaTime)
        {
            soundActionManager.Update(deltaTime);
        }
    }
}
