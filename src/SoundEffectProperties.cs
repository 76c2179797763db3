/*
 * Serializable settings record naming an audio type and clip, with distance, volume, fade and
 * start/end times for playback.
 */
using System;
namespace NorseDemigods
{
	[Serializable]
	public class SoundEffectProperties
	{
		public string AudioTypeName { get; set; }
		public string AudioClipName { get; set; }
		public float MinDistance { get; set; }
		public float MaxDistance { get; set; }
		public float MaxVolume { get; set; }
		public float FadeTime { get; set; }
		public float StartTime { get; set; }
		public float EndTime { get; set; }
	}
}
