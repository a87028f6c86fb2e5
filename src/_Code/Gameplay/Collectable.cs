/*
 * Represents a pickup package placed in the level, which spawns a pooled visual (a package or a
 * zombie) and handles the player driving into it. despawnRespawn rebuilds the visual from the
 * saved "coll_collected_"+myName flag, and CollectableManager calls it in bulk to show or hide
 * pickups. OnTriggerEnter filters out every case where collection is not allowed, marks the
 * package collected and updates the group counters. It then hands the pickup to the active game
 * mode, or respawns it as collected.
 */
using UnityEngine;

public class Collectable : MonoBehaviour
{
	[HideInInspector]
	public bool alreadyCollected = false;	
	
	/// <summary>
	/// Group index into CollectableManager's counters and into package prefab names; it must stay
	/// below CollectableManager.numTypes (5).
	/// </summary>
	public int myGroup = 0;
	
	public string myName = "unset";	

	public bool spawnZombie;
	
	public GameObject subObject;
	
	CZombie myZombie;
	
	/// <summary>
	/// Set by CollectableManager to this object's index in its scan, and passed to game modes on
	/// collection.
	/// </summary>
	public int networkID;
	public int networkValue;

	bool allowTriggerInputs = false;

	/// <summary>
	/// Releases any previous visual to the pool before making a new one, so repeated calls do not
	/// stack visuals.
	/// </summary>
	public void despawnRespawn(bool forceOverride = false, bool overrideValue = false)
	{		
		alreadyCollected = PlayerPrefs.GetInt("coll_collected_"+myName,0) > 0;
		
		if ( subObject != null )
		{
			PoolManager.unMake(subObject);
			subObject = null;
		}

		if ( !spawnZombie )
		{
			// allowTriggerInputs only set to false if we forceOverride
			// Prevents bike hosts being able to get pickups on other player's levels...
			bool candoit = true;
			int madeGroup = myGroup;
			// With forceOverride, overrideValue false hides the package and blocks collection,
			// while true shows a fresh group-0 package regardless of the saved flag.
			if ( forceOverride )
			{
				if ( overrideValue ) {  candoit = true; alreadyCollected = false; madeGroup = 0; }
				else { candoit = false; }
			}

			
			if ( candoit )
			{
				allowTriggerInputs = true;
			
				// The prefab name is built from group and state, e.g. group 2 already collected
				// gives "package_2_collected".
				subObject = PoolManager.make("package_"+(madeGroup)+((alreadyCollected)?("_collected"):("_new")));
				subObject.transform.parent = CollectableManager.CollectablesParent;
				subObject.transform.position = transform.position + Vector3.up*1.0f;
				subObject.transform.localEulerAngles = Vector3.zero;
				networkValue = 1;
			}
			else
			{
				allowTriggerInputs = false;
			}
		}
		else
		{
			// Zombie packages ignore forceOverride and always spawn the "_new" prefab. The
			// collider is then removed and the component disabled, and the zombie receives this
			// object as triggerObject.
			allowTriggerInputs = true;
			if ( !alreadyCollected ) {
				subObject = PoolManager.make("package_"+myGroup+"_new");
				subObject.transform.parent = CollectableManager.CollectablesParent;
				subObject.transform.position = transform.position + Vector3.up*1.0f;
			} else {
				if ( GetComponent<Collider>() ) { GetComponent<Collider>().enabled = false; }
				subObject = PoolManager.make("package_"+myGroup+"_new");
				subObject.transform.parent = CollectableManager.CollectablesParent;
				subObject.transform.position = transform.position + Vector3.up*1.0f;
			}

			Destroy( GetComponent<Collider>() );
			enabled = false;
			
			
			
			myZombie = subObject.GetComponent<CZombie>();
			if ( myZombie != null )
			{
				myZombie.myGroup = myGroup;
				myZombie.name = "Zombie_Group_"+myGroup+"_woo!";
				myZombie.triggerObject = this;
				
				if ( alreadyCollected )
				{
					myZombie.setKnockout(false);
				}
			}
		}
	}

	public void OnTriggerEnter(Collider coll)
	{
		// Guards, in order: screenshot mode ever used, an active mission, Scavenge or Race set up
		// but not running, triggers blocked by despawnRespawn, then anything that is not a local,
		// initialised player vehicle.
		if ( ClearSettings.hasBeenInScreenieMode ) { return; }
		
		if ( MissionManager.currentMission != null ) { return; } // Don't allow packages to be collected on situations
		
		if ( Game_Scavenge.active && !Game_Scavenge.playing ) {
			return;
		}

		if ( Game_Race.active && !Game_Race.playing ) {
			return;
		}

		
		if ( !allowTriggerInputs ) { return; }
		
		Motorcycle_Controller receiver = Motorcycle_Controller.getMCFromParent(coll.transform);
		if ( receiver == null ) { return; }

		if ( receiver.isAI ) { return; }
		if ( receiver.remoteNetworkVehicle ) { return; }
		
		if ( receiver != null && !receiver.hasInitialised ) { return; }
		
		if ( subObject == null ) { return; }
		bool wasCollected = alreadyCollected;
		
		// Saved flags and analytics count only outside Scavenge and Race, so packages taken in
		// those modes read as new again on the next despawnRespawn.
		bool doCollAnalytics = !Game_Scavenge.active && !Game_Race.active;
		
		if ( Motorcycle_Controller.playerCar != null ) {

			alreadyCollected = true;
			
			if ( doCollAnalytics ) {
				PlayerPrefs.SetInt("coll_collected_"+myName, 1);
				PlayerPrefs.Save();
			}
			
			// Rewards run only on the first touch; touching an already collected package again
			// only rewrites the saved flag and repeats the counter message.
			if ( !wasCollected ) {
				CollectableManager.OnCollected(myGroup,doCollAnalytics);
				
				Puff.makeManyPuffs(transform.position, false, 2f);
				
				SoundHandler.playClip( SoundHandler.Sounds.clip_happyup );

				// Don't forget local...
				if ( Motorcycle_Controller.playerCar != null ) {
					// Each new package adds 0.4 to boostFuel.
					Motorcycle_Controller.playerCar.boostFuel += 0.4f;
				}
								
				if ( myZombie != null ) {
					Puff.makeManyPuffs(myZombie.transform.position+Vector3.up*0.5f, true, 1f);
				}
				
				
				if ( Game_Race.active ) {
					GoogleAnalytics.Instance.LogEvent("Collectables", "Player got a box in Race mode.");
					Game_Race.collectedCoin(networkID, receiver.getCarSync().photonView.ownerId, true);
				} else if ( Game_Gather.active ) {
					GoogleAnalytics.Instance.LogEvent("Collectables", "Player got a box in Gather mode.");
					Game_Gather.collectedCoin(networkID, receiver.getCarSync().photonView.ownerId, true);
				} else if ( Game_Scavenge.active ) {
					GoogleAnalytics.Instance.LogEvent("Collectables", "Player got a box in Scavenger mode.");
					Game_Scavenge.collectedCoin(networkID, receiver.getCarSync().photonView.ownerId, true);
				} else {
					// Outside the network game modes the package is respawned so it shows the
					// collected prefab.
					despawnRespawn();
				}
			}
			
			

			
			// On screen instructor
			if ( doCollAnalytics ) {
				Instructor.flash(" ",false,false);
				Instructor.flash(" "+CollectableManager.nameForCollectableType(myGroup)+":",false,false);
				// Shows the group count as collected of total, e.g. "3 of 12", taken from
				// CollectableManager's caches.
				Instructor.flash("  "+TT.blue(""+CollectableManager.getCollCache(myGroup))+TT.white(" of ")+TT.blue(""+CollectableManager.getMaxCache(myGroup)),false,false);
			}
			
			
			if ( !wasCollected && myZombie != null ) {
				myZombie.setKnockout(true);
			}
		}
	}

}
