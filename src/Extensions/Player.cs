namespace Extensions
{
	/// <summary>
	/// One leaderboard row.
	/// </summary>
	public class Player
	{
		public string name;
		public float mass;
		public int ping;
	}
}
