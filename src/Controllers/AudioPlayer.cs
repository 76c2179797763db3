/*
 * Plays a clip through AudioSources that it adds to its own GameObject, fading the volume in and
 * out, and destroys that GameObject once no source remains. Awake starts one of three modes; each
 * nested Audio holds one source and its fade state, and Update advances them and drops the
 * finished ones. In PhasedLoop mode, a source that reaches EndTime spawns a clone that starts from
 * StartTime while the old source fades out, which makes a crossfaded loop. Stop sends a stop RPC
 * to all peers when the object is networked; every path ends in ProcessStop, which sets isStopping
 * so that no more clones are made.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace NorseDemigods.Controllers
{
    public class AudioPlayer : MonoBehaviour
    {
        public enum AudioTypeEnum
        {
            PhasedLoop = 0,
            SteadyLoop = 1,
            OneTime = 2
        }

        [SerializeField] public AudioTypeEnum AudioType;
        [SerializeField] public AudioClip AudioClip;
        [SerializeField] public float MinDistance;
        [SerializeField] public float MaxDistance;
        [SerializeField] public float MaxVolume;
        [SerializeField] public float FadeTime;
        [SerializeField] public float StartTime;
        [SerializeField] public float EndTime;

        /// <summary>
        /// Once this is set, a phased source that is stopping no longer spawns a replacement clone.
        /// </summary>
        protected bool isStopping;
        private readonly List<Audio> audios = new List<Audio>();

        private AudioMixerGroup audioMixerGroup;

        public bool IsPlaying => audios.FirstOrDefault(x => x.AudioSource != null && x.AudioSource.isPlaying) != null;

        /// <summary>
        /// Playback starts here only if the clip is already set when the component wakes up, as
        /// with serialized prefab fields; Setup only stores the values.
        /// </summary>
        private void Awake()
        {
            if (!gameObject.activeSelf || AudioClip == null)
            {
                return;
            }

            switch (AudioType)
            {
                case AudioTypeEnum.OneTime:
                    PlayOneTimeAudio();
                    break;
                case AudioTypeEnum.PhasedLoop:
                    PlayPhasedLoopAudio();
                    break;
                case AudioTypeEnum.SteadyLoop:
                    PlaySteadyLoopAudio();
                    break;
            }
        }

        private void Update()
        {
            // The loop runs backwards because DestroyAudio removes entries; Audio.Update can also
            // remove one, so the index check skips when the list has shrunk, for example when a
            // count of 1 drops to 0 at i = 0.
            for (var i = audios.Count - 1; i >= 0; i--)
            {
                audios[i].Update(Time.deltaTime);
                if (i > audios.Count - 1)
                {
                    continue;
                }

                if (audios[i].AudioSource == null || !audios[i].AudioSource.isPlaying)
                {
                    DestroyAudio(audios[i]);
                }
            }

            // Once the list is empty the whole GameObject is destroyed, so a one-time sound cleans
            // itself up after it finishes.
            if (audios.Count == 0)
            {
                Helper.DestroyGameObject(gameObject);
            }
        }

        /// <summary>
        /// The new source copies the reference's spatial settings; Start then seeks it to
        /// StartTime, which forms the next phase of the loop.
        /// </summary>
        protected void ClonePhasedAudio(Audio reference)
        {
            var audio = new Audio(this);
            audio.AudioSource = gameObject.AddComponent<AudioSource>();
            audio.AudioSource.rolloffMode = AudioRolloffMode.Linear;
            audio.AudioSource.spatialBlend = reference.AudioSource.spatialBlend;
            audio.AudioSource.minDistance = reference.AudioSource.minDistance;
            audio.AudioSource.maxDistance = reference.AudioSource.maxDistance;
            audio.AudioSource.playOnAwake = reference.AudioSource.playOnAwake;
            audio.AudioSource.loop = reference.AudioSource.loop;
            audio.AudioSource.clip = reference.AudioSource.clip;
            SetupAudioSourceDefaults(audio.AudioSource);

            audios.Add(audio);
            audio.Start();
        }

        protected void DestroyAudio(Audio audio)
        {
            Destroy(audio.AudioSource);
            audios.Remove(audio);
        }

        public void Setup(AudioTypeEnum audioType, AudioClip audioClip, float minDistance, float maxDistance,
            float maxVolume, float fadeTime, float startTime, float endTime)
        {
            AudioType = audioType;
            AudioClip = audioClip;
            MinDistance = minDistance;
            MaxDistance = maxDistance;
            MaxVolume = maxVolume;
            FadeTime = fadeTime;
            StartTime = startTime;
            EndTime = endTime;
        }

        private void PlayPhasedLoopAudio()
        {
            var audio = new Audio(this) { AudioSource = gameObject.AddComponent<AudioSource>() };
            audio.AudioSource.rolloffMode = AudioRolloffMode.Linear;
            audio.AudioSource.spatialBlend = 1f;
            audio.AudioSource.clip = AudioClip;
            audio.AudioSource.minDistance = MinDistance;
            audio.AudioSource.maxDistance = MaxDistance;
            audio.AudioSource.playOnAwake = false;
            audio.AudioSource.loop = false;
            SetupAudioSourceDefaults(audio.AudioSource);

            // An EndTime of 0 means it is derived from the clip: a 10 s clip with a 2 s fade gives
            // 8, so the old copy's fade-out ends as the clip ends.
            if (EndTime == 0)
            {
                EndTime = audio.AudioSource.clip.length - FadeTime;
            }

            AudioType = AudioTypeEnum.PhasedLoop;
            audios.Add(audio);
            audio.Start();
        }

        /// <summary>
        /// Public entry point that takes the clip and distances from an existing source and then
        /// starts a steady loop.
        /// </summary>
        public void PlaySteadyLoopAudio(AudioSource source, float maxVolume, float fadeTime)
        {
            AudioClip = source.clip;
            MinDistance = source.minDistance;
            MaxDistance = source.maxDistance;
            MaxVolume = maxVolume;
            FadeTime = fadeTime;
            PlaySteadyLoopAudio();
        }

        private void PlaySteadyLoopAudio()
        {
            var audio = new Audio(this) { AudioSource = gameObject.AddComponent<AudioSource>() };
            audio.AudioSource.rolloffMode = AudioRolloffMode.Linear;
            audio.AudioSource.spatialBlend = 1f;
            audio.AudioSource.clip = AudioClip;
            audio.AudioSource.minDistance = MinDistance;
            audio.AudioSource.maxDistance = MaxDistance;
            audio.AudioSource.playOnAwake = false;
            audio.AudioSource.loop = true;
            SetupAudioSourceDefaults(audio.AudioSource);

            AudioType = AudioTypeEnum.SteadyLoop;
            audios.Add(audio);
            audio.Start();
        }

        private void PlayOneTimeAudio()
        {
            var audio = new Audio(this) { AudioSource = gameObject.AddComponent<AudioSource>() };
            audio.AudioSource.rolloffMode = AudioRolloffMode.Linear;
            audio.AudioSource.spatialBlend = 1f;
            audio.AudioSource.clip = AudioClip;
            audio.AudioSource.minDistance = MinDistance;
            audio.AudioSource.maxDistance = MaxDistance;
            audio.AudioSource.playOnAwake = false;
            audio.AudioSource.loop = false;
            SetupAudioSourceDefaults(audio.AudioSource);

            AudioType = AudioTypeEnum.OneTime;
            audios.Add(audio);
            audio.Start();
        }

        private void SetupAudioSourceDefaults(AudioSource audioSource)
        {
            if (audioMixerGroup == null)
            {
                // The mixer group is borrowed from a prefab's AudioSource and cached; if the scene
                // or prefab is missing it stays null, and the lookup is tried again on the next
                // source.
                audioMixerGroup = ZNetScene.instance?.GetPrefab("sfx_blob_hit")?.GetComponent<AudioSource>()
                    ?.outputAudioMixerGroup;
            }

            audioSource.outputAudioMixerGroup = audioMixerGroup;
            audioSource.priority = 64;
        }

        public void ProcessStop()
        {
            isStopping = true;
            // Iterates backwards because Audio.Stop may remove its entry from the list straight
            // away.
            for (var i = audios.Count - 1; i >= 0; i--)
            {
                audios[i]?.Stop();
            }
        }

        public void Stop()
        {
            // Unity's overloaded equality makes this true for a component that has already been
            // destroyed.
            if (this == null)
            {
                return;
            }

            if (gameObject != null)
            {
                var netView = gameObject.GetComponent<ZNetView>();
                // A networked object with a valid local player stops through an RPC to everybody,
                // so that each peer runs ProcessStop through RPC_Stop; otherwise the stop happens
                // locally only.
                if (netView != null &&
                    netView.IsValid() &&
                    Player.m_localPlayer != null &&
                    Player.m_localPlayer.m_nview != null &&
                    Player.m_localPlayer.m_nview.IsValid())
                {
                    Player.m_localPlayer.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-StopSfx",
                        netView.GetZDO().m_uid);
                }
                else
                {
                    ProcessStop();
                }
            }
        }

        /// <summary>
        /// RPC handler that finds the object by its ZDO id and stops its AudioPlayer; it does
        /// nothing if the scene, the object or the component is missing.
        /// </summary>
        public static void RPC_Stop(long sender, ZDOID gameObjectId)
        {
            if (ZNetScene.instance == null)
            {
                return;
            }

            var gameObject = ZNetScene.instance.FindInstance(gameObjectId);
            if (gameObject != null && gameObject.TryGetComponent<AudioPlayer>(out var audioPlayer))
            {
                audioPlayer.ProcessStop();
            }
        }

        protected class Audio
        {
            private readonly AudioPlayer sfxController;
            public AudioSource AudioSource;
            private AudioStateEnum audioState;

            public Audio(AudioPlayer sfxController)
            {
                this.sfxController = sfxController;
            }

            public void Update(float dt)
            {
                if (AudioSource == null)
                {
                    sfxController.DestroyAudio(this);
                    return;
                }

                // Reaching EndTime calls Stop on every later frame as well; the Decreasing guard
                // in Stop makes only the first of these calls act.
                if (sfxController.EndTime > 0 && AudioSource.time >= sfxController.EndTime)
                {
                    Stop();
                }

                switch (audioState)
                {
                    case AudioStateEnum.Increasing:
                        // Volume changes by MaxVolume/FadeTime per second: MaxVolume 0.8, FadeTime
                        // 2 and dt 0.1 add 0.04 per frame. Start and Stop enter a fade state only
                        // when FadeTime > 0, so this never divides by zero.
                        AudioSource.volume = Mathf.Min(
                            AudioSource.volume + (sfxController.MaxVolume * ((1 / sfxController.FadeTime) * dt)),
                            sfxController.MaxVolume);
                        if (AudioSource.volume >= sfxController.MaxVolume)
                        {
                            audioState = AudioStateEnum.None;
                        }

                        break;
                    case AudioStateEnum.Decreasing:
                        AudioSource.volume = Mathf.Max(
                            AudioSource.volume - (sfxController.MaxVolume * ((1 / sfxController.FadeTime) * dt)), 0);
                        if (AudioSource.volume <= 0f)
                        {
                            // A source that has faded to silence is removed, and with it its
                            // AudioSource component.
                            sfxController.DestroyAudio(this);
                        }

                        break;
                }
            }

            public void Start()
            {
                // The sound fades in only when FadeTime > 0 and it either starts part-way into the
                // clip or is a steady loop; otherwise it starts at full volume.
                if (sfxController.FadeTime > 0 &&
                    (sfxController.StartTime > 0 || sfxController.AudioType == AudioTypeEnum.SteadyLoop))
                {
                    audioState = AudioStateEnum.Increasing;
                    AudioSource.volume = 0;
                }
                else
                {
                    AudioSource.volume = sfxController.MaxVolume;
                }

                AudioSource.Play();

                // The seek comes after Play, so the source begins at StartTime instead of at zero.
                if (sfxController.StartTime > 0)
                {
                    AudioSource.time = sfxController.StartTime;
                }
            }

            public void Stop()
            {
                if (AudioSource == null)
                {
                    sfxController.DestroyAudio(this);
                    return;
                }

                // A source that is already fading out ignores repeated Stop calls, which prevents
                // a new clone on every frame after EndTime.
                if (audioState == AudioStateEnum.Decreasing)
                {
                    return;
                }

                switch (sfxController.AudioType)
                {
                    // While the player is not stopping, a phased source hands over to a fresh
                    // clone before it fades out.
                    case AudioTypeEnum.PhasedLoop
                        when !sfxController.isStopping:
                        sfxController.ClonePhasedAudio(this);
                        break;
                }

                if (sfxController.FadeTime > 0)
                {
                    audioState = AudioStateEnum.Decreasing;
                    return;
                }

                // With no fade time the source is removed at once.
                sfxController.DestroyAudio(this);
            }

            private enum AudioStateEnum
            {
                Increasing,
                Decreasing,
                None
            }
        }
    }
}
