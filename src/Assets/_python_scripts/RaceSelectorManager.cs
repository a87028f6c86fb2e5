using UnityEngine;

// The world's race selectors, one per race number: RaceHandler.setTriggers shows the one for the race in play (or all of them)
public class RaceSelectorManager : MonoBehaviour {

	public static RaceSelectorManager self;

	public GameObject[] raceSelectors = new GameObject[0];// index is the race number

	void Awake() {
		self = this;
	}

	public void enableFor(int raceNumber, bool forceAll) {
		for(int i = 0; i < raceSelectors.Length; i++) {
			if(raceSelectors[i] != null)
				raceSelectors[i].SetActive(forceAll || i == raceNumber);
		}
	}
}
