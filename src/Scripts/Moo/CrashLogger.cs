/*
 * Reports vehicle restores and player crashes to GoogleAnalytics as events, each kind limited by
 * its own cooldown, with crashes also filtered by magnitude. The instance is created on demand as
 * a persistent GameObject unless a scene copy registered itself first. The event text lists each
 * vector component to two decimals, separated by "||" and wrapped in "||[[" and "]]". Optional
 * settings also write the event to the log and place a coloured debug cube at the event position.
 */
using UnityEngine;

public class CrashLogger : MonoBehaviour {

    public bool useDebugLogging;
    public bool useDebugBoxes;

    /// <summary>
    /// Seconds after a logged event during which further events of that kind are dropped.
    /// </summary>
    public float restoreCooldown = 5f;
    public float crashCooldown = 2f;

    /// <summary>
    /// Crashes weaker than this are ignored.
    /// </summary>
    public float minCrashMagnitude = 20f;

    static CrashLogger _instance;

    float lastRestoreTime;
    float lastCrashTime;

    public static CrashLogger Instance
    {
        get
        {
            // A scene copy registered in Awake is returned instead. A destroyed scene copy
            // compares equal to null, so a new persistent one is created.
            if (_instance == null)
            {
                createInstance();
            }

            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            // A second copy stays in the scene, but the static methods use only the first.
            Debug.Log("CrashLogger: Multiple Instances");
        }
    }

    static void createInstance()
    {
        GameObject newObj = new GameObject("CrashLogger_Instance");

        newObj.transform.position = Vector3.zero;
        newObj.transform.rotation = Quaternion.identity;

        // Only the copy created here is marked to survive scene loads. One placed in a scene is
        // not.
        DontDestroyOnLoad(newObj);

        _instance = newObj.AddComponent<CrashLogger>();
    }

    public static void registerRestore(int mode, Vector3 worldPosition, Vector3 forward, Vector3 up, bool isCar = true)
    {

        // The cooldown applies across all modes and positions. After a restore logged at 10.0 s, a
        // call at 14.9 s is dropped and one at 15.1 s is logged.
        if (Time.time < Instance.lastRestoreTime + Instance.restoreCooldown)
        {
            return;
        }

        Instance.lastRestoreTime = Time.time;

        // Position (1,2,3), forward (0,0,1) and up (0,1,0) give
        // "||[[1.00||2.00||3.00||0.00||0.00||1.00||0.00||1.00||0.00||]]".
        string vectorText = "||[[" +
                worldPosition.x.ToString("F2") + "||"
                        + worldPosition.y.ToString("F2") + "||"
                        + worldPosition.z.ToString("F2") + "||"
                        + forward.x.ToString("F2") + "||"
                        + forward.y.ToString("F2") + "||"
                        + forward.z.ToString("F2") + "||"
                        + up.x.ToString("F2") + "||"
                        + up.y.ToString("F2") + "||"
                        + up.z.ToString("F2") + "||"

                + "]]";

        // The vehicle counts as upright only when up.y is above zero. A sideways up vector with y
        // exactly 0 is reported as flipped.
        bool isNormal = up.y > 0;



        string category = isNormal ? "RestoredNormal" : "RestoredFlipped";
        // For example, a car restore while flipped with mode 2 gives the category
        // "CarRestoredFlipped2".
        category = (isCar?"Car":"Bike")+category;

        category += mode.ToString();

        if (Instance.useDebugLogging)
        {
            Debug.Log("|" + category + vectorText);
        }

        GoogleAnalytics.Instance.LogEvent(category, vectorText);

        // DEBUGGING
        if (Instance.useDebugBoxes)
        {
            // Passing up as the direction draws a 1-unit cube along the vehicle's up axis: pink
            // when upright, blue when flipped.
            debugPosition(worldPosition, up, 1f, isNormal ? 0 : 1);
        }
    }

    public static void registerCrash(int mode, Vector3 worldPosition, Vector3 forward, float magnitude)
    {

        // The cooldown is checked before magnitude, and only logged crashes reset it, so a weak
        // crash that is dropped does not block a strong one that follows.
        if (Time.time < Instance.lastCrashTime + Instance.crashCooldown)
        {
            return;
        }

        if (magnitude < Instance.minCrashMagnitude)
        {
            return;
        }

        Instance.lastCrashTime = Time.time;

        string vectorText = "||[[" +
                worldPosition.x.ToString("F2") + "||"
                        + worldPosition.y.ToString("F2") + "||"
                        + worldPosition.z.ToString("F2") + "||"
                        + forward.x.ToString("F2") + "||"
                        + forward.y.ToString("F2") + "||"
                        + forward.z.ToString("F2") + "||"
                        + magnitude.ToString("F2") + "||"
                + "]]";

        // Mode 3 gives the category "PlayerCrashed3".
        string category = "PlayerCrashed" + mode.ToString();

        if (Instance.useDebugLogging)
        {
            Debug.Log("|" + category + "Mag: " + magnitude + "  " + vectorText);
        }


        GoogleAnalytics.Instance.LogEvent(category, vectorText);

        // DEBUGGING
        if (Instance.useDebugBoxes)
        {
            debugPosition(worldPosition, forward, magnitude, 2);
        }
    }

    /// <summary>
    /// The marker materials are built once, on first use, and shared by every debug cube.
    /// </summary>
    static Material _pinkMaterial;

    static Material pinkMaterial
    {
        get
        {
            if (_pinkMaterial == null)
            {
                _pinkMaterial = new Material(Shader.Find("Diffuse"));
                _pinkMaterial.color = new Color(0.8f, 0.2f, 0.4f);
            }

            return _pinkMaterial;
        }
    }

    static Material _blueMaterial;

    static Material blueMaterial
    {
        get
        {
            if (_blueMaterial == null)
            {
                _blueMaterial = new Material(Shader.Find("Diffuse"));
                _blueMaterial.color = new Color(0.4f, 0.2f, 0.8f);
            }

            return _blueMaterial;
        }
    }

    static Material _greenMaterial;

    static Material greenMaterial
    {
        get
        {
            if (_greenMaterial == null)
            {
                _greenMaterial = new Material(Shader.Find("Diffuse"));
                _greenMaterial.color = new Color(0.42f, 0.8f, 0.42f);
            }

            return _greenMaterial;
        }
    }

    /// <summary>
    /// Draws a thin cube whose length equals the magnitude along the given direction. The cube is
    /// moved back half its length and then forward 1 unit, so it ends 1 unit ahead of the point.
    /// With magnitude 20, the centre sits 9 units behind the point and the cube spans from 19
    /// behind to 1 ahead. Type 0 uses pink, 1 blue and 2 green.
    /// </summary>
    static void debugPosition(Vector3 worldPosition, Vector3 forward, float magnitude, int inType)
    {
        GameObject myDebug = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // Parenting the cube to the logger keeps markers grouped under it and removes them along
        // with it.
        myDebug.transform.parent = Instance.transform;

        myDebug.transform.position = worldPosition;

        myDebug.transform.forward = forward;
        myDebug.transform.localScale = new Vector3(0.1f, 0.1f, magnitude);

        myDebug.transform.position -= myDebug.transform.forward * magnitude * 0.5f;
        myDebug.transform.position += myDebug.transform.forward * 1f;

        switch (inType)
        {
            default:
                myDebug.GetComponent<Renderer>().sharedMaterial = pinkMaterial;
                break;
            case 1:
                myDebug.GetComponent<Renderer>().sharedMaterial = blueMaterial;
                break;
            case 2:
                myDebug.GetComponent<Renderer>().sharedMaterial = greenMaterial;
                break;
        }

        // The collider is turned off so the marker does not take part in physics with the
        // vehicles.
        myDebug.GetComponent<Collider>().enabled = false;
    }
}
