/*
 * A grid location on an 8-unit grid that is held at one cell square and carries a flag and a list
 * of ball types.
 */
namespace EndlessMode
{
    public class BallLocation : GridLocation
    {
        public bool AnyType = true;
        public BallPerson.BallPersonType[] BallTypes;

        protected override float GridSize { get { return 8; } }
        void OnValidate()
        {
            Height = 1;
            Width = 1;
        }
    }
}
