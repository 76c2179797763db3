// Stand-in for Unity audio mixing (UnityEngine.Audio): type skeleton; members are added per caller in src/.

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : UnityEngine.Object { }
}
