using UnityEngine;

// Base of the objects that PoolManager hands out: resetPoolable is called each time one is made.
public class Poolable : MonoBehaviour
{
	// a pooled object starts as a dummy until it is put to use (Missile hides this with its own)
	public bool isDummy = true;

	/// <summary>
	/// Overrides call base so that isDummy is reset too.
	/// </summary>
	public virtual void resetPoolable()
	{
		isDummy = true;
	}
}
