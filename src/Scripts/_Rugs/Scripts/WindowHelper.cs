using UnityEngine;

namespace Rugs
{
    // Keeps a windowed game at the game's aspect: when the window is resized, its height follows its width.
    public class WindowHelper : MonoBehaviour
    {
        const float Aspect = 16f / 9f;

        void Update()
        {
            if (Screen.fullScreen)
            {
                return;
            }

            int height = Mathf.RoundToInt(Screen.width / Aspect);
            if (Screen.height != height)
            {
                Screen.SetResolution(Screen.width, height, false);
            }
        }
    }
}
