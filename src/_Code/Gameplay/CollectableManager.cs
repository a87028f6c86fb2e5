/*
 * Keeps per-group counts of collected and total packages in static arrays mirrored in PlayerPrefs.
 * Collectable calls OnCollected, which bumps a count and marks the cache dirty. The next Update
 * then rescans every Collectable in the scene, renumbers their networkIDs and rebuilds both counts
 * from each package's saved flag. The manager also spawns or hides all pickups, owns the shared
 * parent transform for their visuals and supplies colored group names. self is set only during a
 * dirty Update, so spawnRegularPickups and hideAllPickups do nothing before the first rescan.
 */
using UnityEngine;
using System;

public class CollectableManager : MonoBehaviour
{
	/// <summary>
	/// numTypes counts these five values, which size every per-group array.
	/// </summary>
	public enum COLLECTABLE_TYPES {
		PACKAGE = 0,
		PACKAGE_1 = 1,
		PACKAGE_2 = 2,
		PACKAGE_3 = 3,
		PACkAGE_4 = 4,
	}
	
	
	
	bool wasLoading = false;
	bool doneInitialGarageCount = false;
	
	public static void spawnRegularPickups()
	{
		if ( self == null || self.allColls == null ) { return; }

		foreach ( Collectable eachC in self.allColls )
		{
			eachC.despawnRespawn(false);
		}
	}
	
	public static void hideAllPickups()
	{
		if ( self == null ) { return; }

		foreach ( Collectable eachC in self.allColls )
		{
			// forceOverride with false hides plain packages and blocks their collection; zombie
			// packages are rebuilt as usual.
			eachC.despawnRespawn(true, false);
		}
	}
	
	private static bool _doProcessChanges = false;
	/// <summary>
	/// Read-once flag: returns true a single time after setCacheDirty, then resets to false.
	/// </summary>
	public static bool doProcessChanges {  
		get {
			bool output = _doProcessChanges;
			_doProcessChanges = false;
			return output;
		}
	}

	public void Awake()
	{
		// Loads the collected counts from PlayerPrefs before any Collectable asks for them.
		getCollCache(0);
	}

	public Collectable[] allColls;
	
	public static bool cacheDirty = true;
	public static int assignedNetworkIDs = 0;

	public static CollectableManager self;
	
	public static void OnCollected(int inGroup = 0, bool doLog = true)
	{
		if ( self == null ) { Debug.LogError("Add CollectableManager to your scene..."); }
		
		
		int val = getCollCache(inGroup);
		
		val++;
		
		// The increment is written at once, but the rescan in the next Update replaces it with the
		// count of saved "coll_collected_" flags for the group.
		setCollCache(inGroup,val);
		
		
		if ( doLog ) {
			GoogleAnalytics.Instance.LogEvent("Group "+inGroup, string.Empty, val);
		}
		
		
		setCacheDirty();
	}
	
	public static void setCacheDirty(bool forceUpdate = false)
	{
		cacheDirty = true;
		_doProcessChanges = true;
		
		// forceUpdate runs the rescan immediately instead of waiting for the next frame.
		if ( forceUpdate && self != null ) {
			self.Update();
		}
	}
	
	public void Update()
	{
		// Two events force a rescan: the first frame the player is in the garage, and the frame a
		// load timer drops from above zero back to zero.
		if ( !doneInitialGarageCount && GameManager.playerInGarage ) {
			doneInitialGarageCount = true;
			setCacheDirty();
		}
		
		bool nowLoading = Screen_Manager.loadInTimer > 0f;
		if ( wasLoading && !nowLoading ) {
			setCacheDirty();
		}
		wasLoading = nowLoading;
		
		
		if ( cacheDirty )
		{
			self = this;
			
			
			int[] valMap = new int[numTypes];
			int[] totalMap = new int[numTypes];
			
			allColls = FindObjectsOfType(typeof(Collectable)) as Collectable[];
			
			for ( int a = 0; a < allColls.Length; a++ )
			{
				Collectable iCol = allColls[a];
				// IDs follow the order FindObjectsOfType returns, so they are renumbered on every
				// rescan.
				iCol.networkID = a;
				
				// Groups at or above numTypes are logged and left out of both counts.
				if ( iCol.myGroup >= numTypes ) {
					
					Debug.LogError("Collectable with invalid group index "+iCol.myGroup);
					
				} else {
				
					if ( PlayerPrefs.GetInt("coll_collected_"+iCol.myName,0) > 0 ) {
						valMap[iCol.myGroup]++;
					}

					totalMap[iCol.myGroup]++;
				
				}
				
			}
			
			
			// Save common counter system...
			for ( int a = 0; a < valMap.Length; a++ )
			{
				setCollCache(a,valMap[a]);
				setMaxCache(a,totalMap[a]);
			}
			
			cacheDirty = false;
		}
	
		
		
		
	}
	
	static int[] maxCache = new int[0];
	public static int getMaxCache(COLLECTABLE_TYPES inGroup)
	{
		return getMaxCache((int)inGroup);
	}
	public static int getMaxCache(int inGroup)
	{
		// An empty array means not loaded yet; the first call reads "max_cache_0" through
		// "max_cache_4". The setter calls the getter first so the array exists before it is
		// written.
		if ( maxCache.Length == 0 ) {
			maxCache = new int[numTypes];
			
			for ( int a = 0; a < numTypes; a++ )
			{
				maxCache[a] = PlayerPrefs.GetInt("max_cache_"+a,0);
			}
		}
		
		return maxCache[inGroup];
	}
	public static void setMaxCache(COLLECTABLE_TYPES inGroup, int inVal)
	{
		setMaxCache((int)inGroup,inVal);
	}
	public static void setMaxCache(int inGroup, int inVal)
	{
		getMaxCache(inGroup);
		maxCache[inGroup] = inVal;
		PlayerPrefs.SetInt("max_cache_"+inGroup,inVal);
		PlayerPrefs.Save();
	}
	
	
	static int[] collectedCache = new int[0];
	public static int getCollCache(COLLECTABLE_TYPES inGroup)
	{
		return getCollCache((int)inGroup);
	}
	public static int getCollCache(int inGroup = 0)
	{
		if ( collectedCache.Length == 0 ) {
			collectedCache = new int[numTypes];
			
			for ( int a = 0; a < numTypes; a++ )
			{
				collectedCache[a] = PlayerPrefs.GetInt("num_collected_cache_"+a,0);
			}
		}
		
		return collectedCache[inGroup];
	}
	
	public static void setCollCache(COLLECTABLE_TYPES inGroup, int inVal)
	{
		setCollCache((int)inGroup,inVal);
	}
	
	public static void setCollCache(int inGroup, int inVal)
	{
		getCollCache(inGroup);
		collectedCache[inGroup] = inVal;
		PlayerPrefs.SetInt("num_collected_cache_"+inGroup,inVal);
		PlayerPrefs.Save();
	}
	
	
	public static Transform _nosParent;
	/// <summary>
	/// Lazily creates a root object at the origin that parents every package visual, and creates it
	/// again if it has been destroyed.
	/// </summary>
	public static Transform CollectablesParent {
		get {
			if ( _nosParent == null )
			{
				GameObject np = new GameObject("!_NOSParent");
				_nosParent = np.transform;
				_nosParent.localPosition = Vector3.zero;
				_nosParent.localRotation = Quaternion.identity;
			}
		
			return _nosParent;
		}
	}
	
	
	
	public static int numTypes {
		get
		{
			return System.Enum.GetValues(typeof(COLLECTABLE_TYPES)).Length;
		}
	}
	
	
	static bool updatedNames = false;
	static string[] typeNames = new string[0];
	public static string nameForCollectableType ( COLLECTABLE_TYPES inValue ) { return nameForCollectableType((int)inValue); }
	public static string nameForCollectableType ( int inValue ) {
		if ( !updatedNames ) {
			updatedNames = true;
			typeNames = new string[numTypes];
			typeNames[0] = TT.blue("Packages");
			typeNames[1] = TT.red("Red Packages");
			typeNames[2] = TT.green("Green Packages");
			typeNames[3] = TT.realBlue("Blue Packages");
			typeNames[4] = TT.white("Shiny Packages");
		}
		
		// Names are built once; the index wraps with modulo, so 7 gives typeNames[2], "Green
		// Packages".
		return typeNames[inValue % typeNames.Length];
	}
}
