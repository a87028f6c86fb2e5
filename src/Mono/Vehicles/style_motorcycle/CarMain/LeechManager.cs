/*
 * Keeps the scene's handling tuning in one serialized component, which other code reaches through
 * the static self once Awake has run.
 */
using UnityEngine;

//The scene's handling tuning: Motorcycle_Controller leeches these onto the player's EVP VehicleController every physics step.
//An override of 0 means "not overridden".
public class LeechManager : MonoBehaviour
{
    /// <summary>
    /// Set only in Awake, so it stays null until an instance has woken; with several instances in a
    /// scene, the last one to wake replaces the others.
    /// </summary>
    public static LeechManager self = null;

    [Header("Steering Limit")]
    [Space(4)]
    public bool steerLimitEnabled = true;
    public float steerLimitNormal = 0.5f;
    public float steerLimitDrift = 0.7f;

    [Header("Steering Accumulator (0..1, grows while steering)")]
    [Space(4)]
    public float steeringAccumulatorSpeed = 1.0f;
    public float steeringAccumulatorResetSpeed = 2.0f;

    [Header("Lateral Slip")]
    [Space(4)]
    public float lateralSlipOverride = 0;
    public float lateralSlipMultiplierDefault = 1.0f;
    public float lateralSlipMultiplierMax = 1.5f;
    /// <summary>
    /// By default eases from 0 at 0 to 1 at 1, flat at both ends, so 0.5 gives 0.5.
    /// </summary>
    public AnimationCurve slipMultiplierCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Tire Friction")]
    [Space(4)]
    public float tireFrictionOverride = 0;
    public float baseTireFriction = 1.0f;
    public float steeringTireFriction = 0.2f;
    public float tireFrictionBalanceOverride = 0;

    [Header("Downforce")]
    [Space(4)]
    public float guaranteedMinDownForce = 1000f;
    public float guaranteedMinDownForceDrifting = 500f;
    /// <summary>
    /// By default rises in a straight line from 0.5 at 0 to 1 at 1, so 0.5 gives 0.75.
    /// </summary>
    public AnimationCurve steeringDownforceCurve = AnimationCurve.Linear(0, 0.5f, 1, 1);

    void Awake()
    {
        self = this;
    }
}
