/*
 * Holds an ad placement name with the name and amount of the reward it grants; the values are set
 * only in the constructor and read through the getters.
 */
namespace Core.Ads
{
	public class AdPlacement {
		private string rewardName;
		private int rewardAmount;
		private string placementName;

		public AdPlacement (string placementName, string rewardName, int rewardAmount)
		{
			this.placementName = placementName;
			this.rewardName = rewardName;
			this.rewardAmount = rewardAmount;
		}

		public string getRewardName()
		{
			return rewardName;
		}

		public int getRewardAmount()
		{
			return rewardAmount;
		}

		public string getPlacementName()
		{
			return placementName;
		}

		/// <summary>
		/// Joins the three values with " : ", so placement "p", reward "coins" and amount 5 give "p
		/// : coins : 5".
		/// </summary>
		public override string ToString()
		{
			return placementName + " : " + rewardName + " : " + rewardAmount;
		}
	}
}
