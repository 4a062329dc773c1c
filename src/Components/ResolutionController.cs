/*
 * On start, sets the player's screen resolution and full-screen mode from serialized values, which
 * default to a 713 by 525 window.
 */
using UnityEngine;

namespace LANNOLIX.Updater.Components
{
    public class ResolutionController : MonoBehaviour
    {
        [SerializeField] private int screenWidth    = 713;
        [SerializeField] private int screenHeight   = 525;
        [SerializeField] private FullScreenMode fullScreenMode = FullScreenMode.Windowed;

        void Start()
        {
			Screen.SetResolution(screenWidth, screenHeight, fullScreenMode);
        }
    }
}
