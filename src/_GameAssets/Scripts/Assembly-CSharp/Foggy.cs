/*
 * Forces the global fog setting to enableFog while this camera renders, then restores the previous
 * value so other cameras are unaffected.
 */
using UnityEngine;

public class Foggy : MonoBehaviour
{
	[SerializeField]
	private bool enableFog = true;
	
	private bool previousFogState;
	
	private void OnPreRender()
	{
		previousFogState	= RenderSettings.fog;
		RenderSettings.fog	= enableFog;
	}
	private void OnPostRender()
	{
		RenderSettings.fog	= previousFogState;
	}
}
