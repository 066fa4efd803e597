/// <summary>
/// Told by ZombieConversionObject when a ball starts turning into a zombie and when it has turned.
/// </summary>
public interface IZombieNotifications
{
	void Zombie_OnConvertionToZombieStarted(BallPerson ballPerson);
	void Zombie_OnConvertedToZombie(BallPerson ballPerson);
}
