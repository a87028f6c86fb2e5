/*
 * Controls a breakable part of a player vehicle, such as a light. On Start it registers with the
 * vehicle's controller. While intact, it copies the controller's braking and near-player state
 * onto its renderer and lens flare. breakSequence detaches the part and lets a rigidbody drop it;
 * it vanishes after four seconds. restoreSelf puts it back on its saved parent and pose in the
 * init state, which FixedUpdate turns into normal on the next physics step.
 */
using UnityEngine;

public class MonitorJoint : MonoBehaviour 
{
    public enum JointState
    {
        STATE_INIT,
        STATE_NORMAL,
        /// <summary>
        /// STATE_PIKACHU is the detached, broken state; only restoreSelf leaves it.
        /// </summary>
        STATE_PIKACHU
    }
    public JointState myState;

    int frameCount;

	Motorcycle_Controller myController;

    Vector3 startPos;
    Vector3 startRot;
    Transform startParent;

    bool startSet = false;

    Renderer _renderer;
    Rigidbody _body;
    Transform _transform;

    public AudioSource smashSound; //jeez, pune intended

    bool hasLight;
    LensFlare myFlare;
    float initialIntensity = 0;

    public float vanishTimer = 0;

	void Start () 
    {
        // In the garage, Start exits before anything is cached or registered, and startSet stays
        // false.
        if (GameManager.playerInGarage)
        {
            return;
        }

        smashSound = GetComponent<AudioSource>();

        _renderer = GetComponent<Renderer>();
        _body = GetComponent<Rigidbody>();
        _transform = GetComponent<Transform>();

        // The controller is searched for on the parent, then the grandparent, then the
        // great-grandparent.
        myController = transform.parent.GetComponent<Motorcycle_Controller>();
        if (myController == null) myController = transform.parent.parent.GetComponent<Motorcycle_Controller>();
        if (myController == null) myController = transform.parent.parent.parent.GetComponent<Motorcycle_Controller>();

        // AI vehicles drop the part entirely, so only non-AI cars track breakables.
        if (myController.isAI)
        {
            DestroyImmediate(gameObject);
            return;
        }

        // This saved local pose is what restoreSelf returns to, and only once startSet is true.
        startPos = _transform.localPosition;
        startRot = _transform.localEulerAngles;
        startParent = _transform.parent;
        startSet = true;

        myController.registerBreakable(this);

        if (GameManager.playerInGame)
        {
            // In game, parts named with _FL or _FR are deactivated, and parts named with _RL or
            // _RR lose any child named with _wide.
            if(name.IndexOf("_FL") > -1 || name.IndexOf("_FR") > -1) gameObject.SetActive(false);
            if(name.IndexOf("_RL") > -1 || name.IndexOf("_RR") > -1)
            {
                for(int i=0;i<transform.childCount;i++)
                {
                    Transform child = transform.GetChild(i);
                    if (child.name.IndexOf("_wide") > -1)
                    {
                        Destroy(child.gameObject);
                    }
                }
            }
        }

        // Having children only makes the part a candidate light. hasLight stays true only if a
        // LensFlare is found, and that flare's brightness is kept as the lit value.
        if (transform.childCount > 0)
        {
            hasLight = true;
            myFlare = GetComponentInChildren<LensFlare>();
            if (myFlare == null)
            {
                hasLight = false;
            }
            else
            {
                initialIntensity = myFlare.brightness;
            }
        }
	}

	public void restoreSelf()
	{
        // Calling this on a part that isn't broken does nothing.
        if (myState != JointState.STATE_PIKACHU) return;

        if (startSet)
        {
            _transform.parent = startParent;
            _transform.localPosition = startPos;
            _transform.localEulerAngles = startRot;
        }

        myState = JointState.STATE_INIT;

        // Removing the Rigidbody lets the restored part move with its parent again.
        if(_body) DestroyImmediate(GetComponent<Rigidbody>());

        frameCount = 0;

        gameObject.SetActive(true);
        enabled = true;
        if (_renderer) _renderer.enabled = true;

        CObject co = GetComponent<CObject>();
        if (co != null) DestroyImmediate(co);
	}

    public void breakSequence()
    {
        // Parts still in the init state ignore the call, meaning those before their first
        // FixedUpdate after Start or a restore.
        if (myState != JointState.STATE_NORMAL) return;

        if(smashSound != null) smashSound.Play();

        if (_renderer != null)
        {
            
            transform.parent = null;

            // Parts without a renderer change state and start the timer, but never get a rigidbody
            // or fall.
            if (_body == null && _renderer!=null)
            {
                _body = gameObject.AddComponent<Rigidbody>();

            }

            _body.useGravity = true;
            _body.isKinematic = false;
            _body.interpolation = RigidbodyInterpolation.None;
        }

        myState = JointState.STATE_PIKACHU;

        vanishTimer = 4.0f;
    }

	void FixedUpdate () 
	{
        // This promotion is what makes a part breakable one physics step after Start or
        // restoreSelf.
        if(myState == JointState.STATE_INIT)
        {
            myState = JointState.STATE_NORMAL;
        }

        frameCount++;

        if (myState == JointState.STATE_NORMAL)
        {
            if (hasLight && myFlare != null)
            {
                bool braking = false;

                // Any brake input or a negative speed input counts as braking, which sets the
                // flare's brightness to the saved value; otherwise it is zero.
                if (myController.cachedBrake > 0 || myController.cachedInSpeed < 0)
                {
                    braking = true;
                }
                
                if(braking && !myFlare.enabled) myFlare.enabled = true;
                myFlare.brightness = braking ? initialIntensity : 0.0f;
                // The flare's on/off state ends up following cachedNearPlayer, so it stays off
                // away from the player even while braking.
                if (myFlare.enabled != myController.cachedNearPlayer) myFlare.enabled = myController.cachedNearPlayer;
            }

            if (_renderer != null)
            {
                // While the controller is flashing, renderer visibility is left alone.
                if (myController.isFlashing)
                {
                    
                }
                else
                {
                    if (_renderer.enabled != myController.cachedNearPlayer) _renderer.enabled = myController.cachedNearPlayer;
                }
            }
        }
        else
        {
            if (myFlare != null && myFlare.enabled) myFlare.enabled = false;
            if (myState == JointState.STATE_PIKACHU && vanishTimer>0)
            {
                // The countdown runs on physics steps: 4.0 seconds at a fixedDeltaTime of 0.02 is
                // 200 steps before the part is hidden and disabled.
                vanishTimer -= Time.fixedDeltaTime;
                if (vanishTimer <= 0)
                {
                    vanishTimer = 0;
                    if(_body) _body.isKinematic = true;
					enabled = false;
                    gameObject.SetActive(false);
                    if(_renderer) _renderer.enabled = false;
                }
            }           
        }
	}
}
