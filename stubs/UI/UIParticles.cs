// Stand-in for the UGUI Particles asset (Kamgam.UGUIParticles): the game imports the namespace but uses
// none of its members; this component only gives the host something to place where the scene has UI
// particles. Nothing is drawn.
using UnityEngine;

namespace Kamgam.UGUIParticles
{
    public class UIParticles : MonoBehaviour
    {
    }
}
