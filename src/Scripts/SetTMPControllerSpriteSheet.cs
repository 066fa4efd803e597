using UnityEngine;
using TMPro;

public class SetTMPControllerSpriteSheet : MonoBehaviour
{
    public int playerIndex = 0;

    void Awake()
    {
        TextMeshProUGUI textMeshProUGUI = GetComponent<TextMeshProUGUI>();
        
        if(textMeshProUGUI != null)
        {
            textMeshProUGUI.spriteAsset = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeTMPSheet(playerIndex);
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
