// Stand-in for the UGUI Particles asset (Kamgam.UGUIParticles): the game imports the namespace but uses
// none of its members; this empty component is here so that the game's `using` compiles.
using UnityEngine;

namespace Kamgam.UGUIParticles
{
    public class UIParticles : MonoBehaviour
    {
    }
}
