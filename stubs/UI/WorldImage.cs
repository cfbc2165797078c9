// Stand-in for the UGUI World Image asset's WorldImage (Kamgam.UGUIWorldImage): a UI graphic that would
// show 3D objects inside the UI; it keeps its colour (through Graphic) and draws nothing.
using UnityEngine.UI;

namespace Kamgam.UGUIWorldImage
{
    public class WorldImage : Graphic
    {
    }
}
