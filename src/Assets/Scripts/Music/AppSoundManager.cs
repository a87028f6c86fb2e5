using UnityEngine;

/// <summary>
/// Persists audio settings between game loads & levels.
/// </summary>
public class AppSoundManager : MonoBehaviour
{
    /// <summary>
    /// These statics persist only in memory for the lifetime of the application; nothing here saves
    /// them.
    /// </summary>
    public static float _MusicVolume = 1;
    public static float SfxVolume = 1;
    public static bool MuteSfx = false;
    public static bool MuteMusic = false;
}
