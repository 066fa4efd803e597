/*
 * Gives each network object an index from a shared static counter when it wakes in play mode, and
 * keeps the INetMessageHandler found on the same GameObject. An index already set (anything but
 * ushort.MaxValue) is kept, but the counter still advances by one. ResetUniqueIDCounter restarts
 * numbering at 0.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NetworkObjID : MonoBehaviour
{
    private static int uniqueObjIndexCounter = 0;
    #region Members and Accessors
    [SerializeField]
    public ushort uniqueObjIndex = ushort.MaxValue;
    public const ushort NET_ID_NULL = ushort.MaxValue;

    private INetMessageHandler iNetObj;
    #endregion

    public INetMessageHandler GetNetObject()
    {
        return iNetObj;
    }

    public ushort GetUniqueBallObjIndex()
    {
        return uniqueObjIndex;
    }

    public static void ResetUniqueIDCounter()
    {
        uniqueObjIndexCounter = 0;
    }

    #region Unity MonoBehaviour Functions
    void Awake()
    {
        iNetObj = GetComponent<INetMessageHandler>();

        // In the editor outside play mode only the handler lookup runs, so editing a scene assigns
        // no indices.
        if (Application.isEditor)
        {
            if (Application.isPlaying == false)
            {
                return;
            }
        }

        if (ushort.MaxValue == uniqueObjIndex)
        {
            uniqueObjIndex = (ushort)uniqueObjIndexCounter++;
        }
        else
        {
            //It has already been assigned, but we should still increment the counter.
            //(some code path to get out of sync.)
            uniqueObjIndexCounter++;
        }
    }
    #endregion
    
}
