// Stand-in for BeamEmitter, the third-party component that draws the energy wisp's beam (Resources.cs
// adds it to the energy beam prefab). It only draws, so it is not rebuilt: it holds what the
// plug-in sets.
using System.Collections.Generic;
using UnityEngine;

public partial class BeamEmitter : MonoBehaviour
{
    public List<LineRenderer> Beams = new List<LineRenderer>();
    public List<ParticleSystem> BeamSystems = new List<ParticleSystem>();
    public Transform BeamTarget;
    public GameObject BeamTargetHitFX;
    public List<float> DesiredWidth = new List<float>();
    public List<float> DefaultDensity = new List<float>();
}
