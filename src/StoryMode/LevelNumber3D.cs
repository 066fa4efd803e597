/*
 * Shows the endless run's LevelsPlayed count on a 3D text.
 */
using TMPro;
using UnityEngine;

namespace EndlessMode
{
    public class LevelNumber3D : MonoBehaviour
    {
        private int levelNumber;
        private TextMeshPro text;

        private void Awake()
        {
            this.text = base.GetComponent<TextMeshPro>();
        }

        private void Update()
        {
            // The text is rebuilt only when the count changes. Because the field starts at 0, a
            // count of 0 leaves the text untouched.
            if (EndlessMode.EndlessInstance != null && this.levelNumber != EndlessMode.EndlessInstance.LevelsPlayed)
            {
                this.levelNumber = EndlessMode.EndlessInstance.LevelsPlayed;
                this.text.text = this.levelNumber.ToString();
            }
        }
    }
}
