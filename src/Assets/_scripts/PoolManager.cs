/*
 * Keeps one list of inactive objects per pool name, plus a map from each object it has made or
 * taken back to its pool name. makeFromPool takes the most recently returned object, or
 * instantiates the named prefab under the manager. It then activates the object and calls
 * resetPoolable on each Poolable. returnToPool deactivates the object, parents it back and adds it
 * to its list.
 */
using UnityEngine;
using System.Collections.Generic;

// Pools of objects made from the scene's named prefabs: make("name") reuses a free object of that pool or
// instantiates the prefab of that name; unMake puts an object back, inactive, for the next make.
public class PoolManager : MonoBehaviour
{
	// each prefab's name is the name of its pool
	public GameObject[] prefabs;

	static PoolManager self;

	Dictionary<string, List<GameObject>> freeObjects = new Dictionary<string, List<GameObject>>();
	/// <summary>
	/// Lets returnToPool find an object's pool without relying on its name; an object not listed
	/// here is filed under its current name.
	/// </summary>
	Dictionary<GameObject, string> poolNames = new Dictionary<GameObject, string>();

	void Awake()
	{
		self = this;
	}

	public static GameObject make( string inName )
	{
		if( self == null )
		{
			Debug.LogError( "PoolManager: no pools for " + inName );
			return null;
		}
		return self.makeFromPool( inName );
	}

	public static void unMake( GameObject inObject )
	{
		if( inObject == null ) return;

		// Without a manager the object is only hidden, not kept for reuse.
		if( self == null )
		{
			inObject.SetActive( false );
			return;
		}
		self.returnToPool( inObject );
	}

	GameObject makeFromPool( string inName )
	{
		GameObject made = null;

		List<GameObject> free = freeList( inName );
		// A destroyed object left in the list compares equal to null, so the loop drops it and
		// tries the next one.
		while( made == null && free.Count > 0 )
		{
			made = free[free.Count - 1];
			free.RemoveAt( free.Count - 1 );
		}

		if( made == null )
		{
			GameObject prefab = prefabFor( inName );
			if( prefab == null )
			{
				Debug.LogError( "PoolManager: no prefab named " + inName );
				return null;
			}
			made = Instantiate( prefab );
			// Naming the object after its pool means the name fallback in returnToPool still finds
			// the right pool.
			made.name = inName;
			made.transform.parent = transform;
			poolNames[made] = inName;
		}

		made.SetActive( true );
		foreach( Poolable p in made.GetComponents<Poolable>() )
		{
			p.resetPoolable();
		}
		return made;
	}

	void returnToPool( GameObject inObject )
	{
		string poolName;
		if( !poolNames.TryGetValue( inObject, out poolName ) )
		{
			poolName = inObject.name;
			poolNames[inObject] = poolName;
		}

		inObject.SetActive( false );
		inObject.transform.parent = transform;

		List<GameObject> free = freeList( poolName );
		// A second unMake of the same object would otherwise add it twice, so two makes could hand
		// out one object.
		if( !free.Contains( inObject ) )
		{
			free.Add( inObject );
		}
	}

	List<GameObject> freeList( string inName )
	{
		List<GameObject> free;
		if( !freeObjects.TryGetValue( inName, out free ) )
		{
			free = new List<GameObject>();
			freeObjects[inName] = free;
		}
		return free;
	}

	GameObject prefabFor( string inName )
	{
		if( prefabs == null ) return null;
		foreach( GameObject p in prefabs )
		{
			if( p != null && p.name == inName ) return p;
		}
		return null;
	}
}
