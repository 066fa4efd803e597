public interface IZombieNotifications
{
	void Zombie_OnConvertionToZombieStarted(BallPerson ballPerson);
	void Zombie_OnConvertedToZombie(BallPerson ballPerson);
}
