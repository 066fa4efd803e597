// Stand-in for InControl's InputManager and InControlManager: the device list holds the one virtual gamepad, which is
// always the active device. InControlManager is the component that a scene would hold; Instance makes it when needed.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        static readonly InputDevice gamepad = new InputDevice();

        public static ReadOnlyCollection<InputDevice> Devices { get; } = new List<InputDevice> { gamepad }.AsReadOnly();
        public static InputDevice ActiveDevice => gamepad;
    }

    public class InControlManager : MonoBehaviour
    {
        static InControlManager instance;

        public static InControlManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("InControl");
                    instance = go.AddComponent<InControlManager>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        void Awake()
        {
            if (instance == null) instance = this;
        }
    }
}
