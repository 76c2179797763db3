// Stand-in for Unity audio mixing (UnityEngine.Audio): a mixer group is a named asset that AudioSource.outputAudioMixerGroup holds.

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : UnityEngine.Object { }
}
