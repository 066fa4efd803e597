// steers a CarController in place of a driver
public interface ICarControllerController
{
    void GetInput(out float steer, out bool drift);
}
