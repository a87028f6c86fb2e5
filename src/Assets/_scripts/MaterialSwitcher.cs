using UnityEngine;

// Switches the look of a set of materials: while switcherEnabled is on they wear switchedShader, and
// they get their own shaders back when it goes off (Screen_Manager's "global_minimap" button toggles it).
public class MaterialSwitcher : MonoBehaviour
{
	public static MaterialSwitcher self;

	public bool switcherEnabled = false;
	public Material[] switchableMaterials = new Material[0];
	public Shader switchedShader;

	bool switched = false;
	Shader[] originalShaders;

	void Awake()
	{
		self = this;
	}

	// the materials are shared assets: they get their own shaders back when the switcher goes
	void OnDestroy()
	{
		switcherEnabled = false;
		// Calling Update directly restores the shaders at once, because no further Update runs on
		// a destroyed object.
		Update();
	}

	void Update()
	{
		// It acts only on a change, so turning switcherEnabled on and off within one frame does
		// nothing.
		if( switcherEnabled == switched ) return;
		switched = switcherEnabled;

		if( switched )
		{
			// The originals are saved on each switch-on, and switch-off restores them from here.
			// Null material slots are skipped both ways.
			originalShaders = new Shader[switchableMaterials.Length];
			for( int i = 0; i < switchableMaterials.Length; i++ )
			{
				if( switchableMaterials[i] == null ) continue;
				originalShaders[i] = switchableMaterials[i].shader;
				switchableMaterials[i].shader = switchedShader;
			}
		}
		else
		{
			for( int i = 0; i < switchableMaterials.Length; i++ )
			{
				if( switchableMaterials[i] == null ) continue;
				switchableMaterials[i].shader = originalShaders[i];
			}
		}
	}
}
