/// <summary>
/// Value type pairing a Snowball with a distance, both set by its constructor.
/// </summary>
internal struct ClosestBall
{
	public Snowball snowball;

	public float distance;

	public ClosestBall(Snowball snowball, float distance)
	{
		this.snowball = snowball;
		this.distance = distance;
	}
}
