using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;

public class AIGPSHandler : MonoBehaviour 
{
	public NavMeshAgent NavAgent;
	public AIHandler SelfAI;
	public bool DrawLines;
	public LineRenderer GPSTrail;

    private bool _ValidDestination;
    public bool ValidDestination
    {     
        get
        {
            return _ValidDestination;
        }
        private set
        {
            _ValidDestination = value;
        }
    }

    public bool IsPathReady { get; private set; }
	public float DistToNextCorner { get; private set; }

    bool HasUpdatedOnce = false;    //A flag to save performance by keeping track of whether the script has run at least once
    bool NeedsUpdatingPerFrame = true;  //A flag to save performance by only running per frame when the NPC is currently drawing lines

    Vector3 GPSHeightAdjustment = new Vector3(0, 10, 0);

	public void showTrail()
	{
		GPSTrail.enabled = true;
	}

    public void SetDestination(Vector3 Destination)
    {
		GPSTrail.enabled = true;
        enabled = true;

        NeedsUpdatingPerFrame = true;   //See comments in header
        HasUpdatedOnce = false; //Same

		IsPathReady = false;
    }

    System.Collections.IEnumerator SetPathDrawnState()
    {
        yield return new WaitForEndOfFrame();
    }

    public void DisableGPS()
    {
		GPSTrail.enabled = false;

		NavAgent.Stop();

		IsNavAgentPaused = true;
		enabled = false;
    }

	bool IsNavAgentPaused = true;
    void Update()
    {
		if (!StateManager.shouldThingsTick) { return; }

        if (!GPSTrail.enabled && DrawLines) {

#if !UNITY_EDITOR
            return;
#endif
        }
        
		if (DrawLines)
		{
            if (MinimapManager.Instance != null)
            {
                float StartWidth = 1f * MinimapManager.Instance.ZoomLevel;
                float EndWidth = 1f * MinimapManager.Instance.ZoomLevel;

                GPSTrail.startWidth = StartWidth;
                GPSTrail.endWidth = EndWidth;
            }
		}

        if (!NeedsUpdatingPerFrame)
        {
            if (HasUpdatedOnce) { return; }
        }

		if (IsNavAgentPaused) { if (NavAgent != null) { NavAgent.Resume(); } }

		IsNavAgentPaused = false;

		if (!IsPathReady)
		{
			if (!NavAgent.pathPending && NavAgent.pathStatus == NavMeshPathStatus.PathComplete)
			{
				IsPathReady = true;
			}
			else
			{
				IsPathReady = false;

				return;
			}
		}

		NavMeshPath Path = SelfAI.StoredPath;

		if (Path.status != NavMeshPathStatus.PathComplete) { return; }
		if (Path.corners.Length == 0){ return; }

		if (DrawLines) { GPSTrail.positionCount = Path.corners.Length; }
		
		float FoundDist = 0;

		for (int i = 0; i < Path.corners.Length; i++)
		{
			if (i > 0) { FoundDist += Vector3.Distance(Path.corners[i - 1], Path.corners[i]); }

			if (i == 1)
			{
				DistToNextCorner = FoundDist;
            }

			if (DrawLines) { GPSTrail.SetPosition(i, Path.corners[i] + GPSHeightAdjustment); }
		}

		StartCoroutine(SetPathDrawnState());

		HasUpdatedOnce = true;
    }
}
