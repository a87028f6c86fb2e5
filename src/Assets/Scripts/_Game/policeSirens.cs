/*
 * Blinks a vehicle's siren lens flares and controls its siren audio. Each flare has a SirenTiming
 * countdown; when it runs out, the flare's brightness flips between zero and the brightness field.
 * When the last flare's countdown runs out, every timer is re-armed from a delay table picked by
 * vehicleID. ToggleSirens switches flares and audio together, and the static Instance points at
 * the sirens of a non-AI vehicle for enableIfNotEnabledLol.
 */
using UnityEngine;
using System.Collections.Generic;

public class SirenTiming
{
    private bool _enabled;
    public bool enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            _enabled = value;
        }
    }
    private float _timer;
    public float timer
    {
        get
        {
            return _timer;
        }
        set
        {
            _timer = value;
        }
    }
}
public class policeSirens : MonoBehaviour
{
    public int vehicleID = 0;
    /// <summary>
    /// Replaced by startEnabled in Start; while false, Update does no blinking.
    /// </summary>
    public bool moop_enabled = true;
    public AudioSource sirenAudio;
    public List<LensFlare> Sirens = new List<LensFlare>();
    /// <summary>
    /// One entry per flare, in the same order, created once by SirenCounterReset(true).
    /// </summary>
    private List<SirenTiming> SirenTimer = new List<SirenTiming>();


    public static policeSirens Instance;
    public float brightness = 0.5f;
    public bool startEnabled = false;

    public static void enableIfNotEnabledLol()
    {
        if (!policeSirens.Instance) { return; }
        // Toggles only when off, so repeated calls leave the sirens on.
        if (!Instance.moop_enabled) { Instance.ToggleSirens(); }
    }
    private bool checkIfAI()
    {
        Transform parent = transform.parent;

        while (parent)
        {
            Motorcycle_Controller controller = parent.GetComponent<Motorcycle_Controller>();

            if (controller)
            {
                return controller.isAI;
            }
            parent = parent.parent;
        }

        // Having no Motorcycle_Controller among the parents counts as AI, so such sirens never
        // become Instance.
        return true;
    }
    void Start()
    {

        bool isAI = checkIfAI();

        // Without a GameManager the component disables itself before any timers are built.
        if (GameManager.Instance == null)
        {
            enabled = false;
            return;
        }
        moop_enabled = startEnabled;


        if (!isAI) 
        {
            Instance = this;
        }

        // Called with true only here; later resets index the entries created now.
        SirenCounterReset(true);
        if ((GameManager.playerInGame)&&(startEnabled))
        {
            if (sirenAudio)
            {
                // Audio starts after one second only when the player is in game and the sirens
                // start on; otherwise the source stays stopped and disabled until ToggleSirens
                // enables it.
                sirenAudio.PlayDelayed(1);
            }
        }
        else
        {
            if (sirenAudio)
            {
                sirenAudio.Stop();
                sirenAudio.enabled = false;
            }
        }

        setLightState(moop_enabled);
    }

    void OnDisable()
    {
        if (policeSirens.Instance == this)
        {
            policeSirens.Instance = null;
        }
    }

    void SirenCounterReset(bool init)
    {
        if (Sirens.Count > 0)
        {
            for (int p = 0; p < Sirens.Count; p++)
            {
                if (init)
                {
                    SirenTimer.Add(new SirenTiming());
                }
                SirenTimer[p].enabled = true;

                // IDs outside 1 to 6, including the default 0, leave timers unchanged, so with new
                // timers at 0 every flare toggles every frame.
                switch (vehicleID)
                {
                    //BLUE/RED XENON
                    case 1:
                        SirenTimer[p].timer = 0.20f;
                        break;

                    //BLUE/RED LED
                    case 2:
                        SirenTimer[p].timer = 0.15f;
                        break;

                    //WHITE BLUE/RED LED
                    case 3:
                        SirenTimer[p].timer = (p >= 2 ? 0.35f : 0f);
                        break;

                    //WHITE BLUE/RED LED
                    case 4:
                        SirenTimer[p].timer = (p >= 2 ? 0.35f : 0f);
                        break;

                    //WHITE BLUE RED LED
                    case 5:
                        // Example with 6 flares: flares 0 and 1 get 0, flares 2 to 4 get 0.15 and
                        // flare 5 gets 0.25, so each cycle lasts 0.25 s, with 0 and 1 flipping at
                        // its start and 2 to 4 flipping 0.15 s in.
                        SirenTimer[p].timer = (p >= 2 ? (p >= 5 ? 0.25f : 0.15f) : 0f);
                        break;

                    //WHITE BLUE RED XENON
                    case 6:
                        SirenTimer[p].timer = (p >= 2 ? (p >= 5 ? 0.5f : 0.25f) : 0f);
                        break;
                }
            }
        }
    }
    public void ToggleSirens()
    {
        moop_enabled = !moop_enabled;
        setLightState(moop_enabled);
        if (sirenAudio)
        {
            sirenAudio.enabled = moop_enabled;
            if (moop_enabled)
            {
                sirenAudio.Play();
            }
        }
    }
    void setLightState(bool state)
    {
        foreach (LensFlare l in Sirens)
        {
            l.enabled = state;
        }
    }
    void Update()
    {
        if (!moop_enabled) { return; }
        if (Sirens.Count <= 0) { return; }
        // Blinking stops if the flare list no longer matches the timer list in length.
        if ((SirenTimer == null)||(SirenTimer.Count != Sirens.Count)) { return; }

        for (int c = 0; c < Sirens.Count; c++)
        {
            if (SirenTimer[c].enabled)
            {
                SirenTimer[c].timer -= Time.deltaTime;
            }
            if ((SirenTimer[c].timer <= 0)&&(SirenTimer[c].enabled))
            {
                SirenTimer[c].enabled = false;
                // Re-arming happens only when the last flare expires, so a flare with a longer
                // delay than the last one is re-armed before it can toggle; the last flare still
                // toggles below.
                if (c == Sirens.Count - 1)
                {
                    SirenCounterReset(false);
                }
                if (Sirens[c].brightness > 0)
                {
                    Sirens[c].brightness = 0;
                }
                else
                {
                    Sirens[c].brightness = brightness;
                }
            }
        }
    }
}
