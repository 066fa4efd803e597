// Stand-in for InControl's player actions. The game creates actions by name and binds nothing, so an action reads the
// input script under its own name (the action "Move Left" is the script control "MoveLeft"; case and spaces are ignored).
using System.Collections.Generic;

namespace InControl
{
    public class PlayerAction : InputControl
    {
        internal PlayerAction(string name) : base(name) { }
    }

    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        internal PlayerTwoAxisAction(PlayerAction x, PlayerAction y) : base(x, y) { }
    }

    public abstract class PlayerActionSet
    {
        readonly List<PlayerAction> actions = new List<PlayerAction>();

        protected PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name);
            actions.Add(action);
            return action;
        }
    }
}
