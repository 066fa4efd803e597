using UnityEngine;
using TMPro;

public class ShowTimeSinceLevelStart : MonoBehaviour
{
    TextMeshProUGUI text;
    float timer = -3;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        if (WhiteBallController.P1 == null || WhiteBallController.P1.ballPerson.freeze == true)
            return;

        timer += Time.deltaTime;
        if (timer > 0)
        {
            text.text = timer.ToString("00.00");
        }
    }
}
