using System;
using UnityEngine.Events;

/// <summary>
/// Something a CheeseRail does when the ball riding it arrives at one of the rail's points:
/// OnArrive is invoked when the ball reaches point Index.
/// </summary>
[Serializable]
public class RailEvent
{
    public int Index;
    public UnityEvent OnArrive = new UnityEvent();
}
