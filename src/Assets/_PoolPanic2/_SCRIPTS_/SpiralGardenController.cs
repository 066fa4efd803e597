/*
 * Shows a spiral garden sprite whose stage, from 1 to 30, follows tower completion. The sprite is
 * loaded once into a static field that Awake clears, so later instances reuse it.
 */
using Rugs;
using UnityEngine;

public class SpiralGardenController : MonoBehaviour
{
    public SpriteRenderer sr;

    private static Sprite mySprite;

    void Awake()
    {
        mySprite = null;
    }

    void Start()
    {
        if (mySprite == null)
        {
            int count = 0;
            float step =  GameController.Instance.GetPercentOfTowerComplete();
            float percentage = 0.0f;
            float lastPercentage = 0.0f;

            // Each door threshold that has been passed adds 5 stages, and the threshold in
            // progress adds a floored share of 5. For example, thresholds 0.2 and 0.4 with
            // completion 0.3 give 5 + floor(5 × 0.5) = 7.
            for (int i = 0; i < MapTowerManager.instance.towerDoorOpeningPercentages.Length; i++)
            {
                 percentage = MapTowerManager.instance.towerDoorOpeningPercentages[i];
                if (percentage <= step)
                {
                    count += 5;
                }
                else
                {
                    float t = (step - lastPercentage) / (percentage - lastPercentage);
                    count += Mathf.FloorToInt(5 * t);

                    break;
                }

                lastPercentage = percentage;
            }

            if(count < 1)
                count = 1; 

            if (count > 30)
                count = 30;

            mySprite = Resources.Load<Sprite>("_Images/Map/map_towerGarden/map_miniSpiral_" + count);
        }

        sr.sprite = mySprite;
    }

    void Update()
    {
    }
}
