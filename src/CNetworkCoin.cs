using UnityEngine;

/// <summary>
/// CObject.Start marks this as a moving object, so secondaryCheck controls whether it shows.
/// </summary>
public class CNetworkCoin : CObject {
	public int networkID;
	public int networkValue = 1;

	public override void Start() {
		base.Start();
	}

	// network coins are not shown during missions
	protected override bool secondaryCheck() {
		if(MissionManager.currentMission != null) {
			return false;
		}
		return base.secondaryCheck();
	}
}
