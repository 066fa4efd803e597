/*
 * Disables its game object at start based on whether every listed level is complete: it hides once
 * all are complete, or, with deactivateIfIncomplete set, while any is incomplete.
 */
using UnityEngine;

public class DeActivateIfAllComplete : MonoBehaviour
{
    public ComponentWithLevelAndArea[] levelAreaList;
    public bool deactivateIfIncomplete;


    private void Start()
    {
        // An empty list counts as all complete.
        bool allComplete = true;
        for (int i = 0; i < levelAreaList.Length; i++)
        {
            ComponentWithLevelAndArea componentWithLevelAndArea = levelAreaList[i];
            if(!GameController.IsLevelComplete(componentWithLevelAndArea.areaIndex, componentWithLevelAndArea.levelIndex))
            {
                allComplete = false;
                break;
            }
        }

        if(allComplete && !deactivateIfIncomplete || !allComplete && deactivateIfIncomplete)
        {
            this.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
