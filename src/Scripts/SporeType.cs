public enum SporeType
{
    Triangle,
    Square
}
