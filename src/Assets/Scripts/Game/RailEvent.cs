using System;
using UnityEngine.Events;

// invoked when the ball riding a CheeseRail reaches point Index
[Serializable]
public class RailEvent
{
    public int Index;
    public UnityEvent OnArrive = new UnityEvent();
}
