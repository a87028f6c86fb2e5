using UnityEngine;

//What the car's trails share (WheelTrail, WindTrail, BoostTrail): their car, their TrailRenderer and its full
//length, and putting a prefab's instance on the car.
public class CarTrail : MonoBehaviour
{
    public Motorcycle_Controller myController;

    protected TrailRenderer trail;
    protected float fullTime;

    // an instance of inPrefab under inParent, with a T on it (the prefab's own, or a new one) for inController
    protected static T spawn<T>(GameObject inPrefab, Motorcycle_Controller inController, Transform inParent) where T : CarTrail
    {
        GameObject go = Instantiate(inPrefab);
        go.transform.parent = inParent;

        T ct = go.GetComponent<T>();
        if (ct == null)
        {
            ct = go.AddComponent<T>();
        }
        ct.myController = inController;
        return ct;
    }

    void Start()
    {
        trail = GetComponentInChildren<TrailRenderer>();
        if (trail != null)
        {
            fullTime = trail.time;
        }
    }
}
