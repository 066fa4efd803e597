/// <summary>
/// Something other than a driver that steers a CarController (for example a bumper car operator ball).
/// </summary>
public interface ICarControllerController
{
    void GetInput(out float steer, out bool drift);
}
