/*
 * Shows a floating name label for a networked player. It stays hidden until initialise supplies
 * the followed object and player id. After that, each LateUpdate shows the name with its distance
 * from the local bike and moves a separate target transform to the followed object. When that
 * object is behind the camera, the target is parented to the camera and pinned toward the object's
 * side. Once the object is gone, both objects are destroyed.
 */
using System;
using UnityEngine;
public class NetplayLabel : MonoBehaviour
{
	private bool _initialised;

	public Transform targetTransform;

	public float yOffset = 1f;

	public float xOffset = 1f;

	[Header("Readonly (DEBUG)")]
	public string cachedName = "loading...";

	private GameObject _targetObject;

	public UISprite subGraphic;

	private int _playerID;

	private UILabel _label;

	public float lastUpdateTime;

	private void Awake()
	{
		// Keeps a label hidden until initialise sets the flag and reactivates it.
		if (!_initialised)
		{
			base.gameObject.SetActive(false);
		}
	}

	public void initialise(GameObject inTarget, int inPlayerID)
	{
		_initialised = true;
		_label = GetComponent<UILabel>();
		_playerID = inPlayerID;
		cachedName = NetplayManager.getExternalName(inPlayerID, false);
		_label.text = cachedName;
		_label.transform.rotation = Quaternion.identity;
		_targetObject = inTarget;
		targetTransform.gameObject.layer = LayerMask.NameToLayer("Default");
		// Detached so the world positions set later apply directly.
		targetTransform.parent = null;
		targetTransform.position = Vector3.zero;
		base.gameObject.SetActive(true);
	}

	private void LateUpdate()
	{
		if (_initialised && _targetObject != null)
		{
			if (_label.overflowMethod != UILabel.Overflow.ResizeFreely)
			{
				_label.overflowMethod = UILabel.Overflow.ResizeFreely;
			}
			if (Motorcycle_Controller.playerCar != null && Time.time > lastUpdateTime + 0.25f)
			{
				float distance = (Motorcycle_Controller.playerCar.transform.position - _targetObject.transform.position).magnitude;
				_label.text = cachedName + "(" + distance.ToString("#") + "m)";
			}
			if (_targetObject != null)
			{
				Vector3 cameraPos = CamSmoothFollow.self.rigidPos;
				Vector3 cameraForward = CamSmoothFollow.self.rigidRot * Vector3.forward;
				Vector3 toTarget = (_targetObject.transform.position - cameraPos).normalized;
				// The dot product of two unit vectors is below zero when the target lies behind
				// the camera.
				float facing = Vector3.Dot(cameraForward, toTarget);
				if (facing < 0f)
				{
					float side = Mathf.Sign(CamSmoothFollow.self.transform.InverseTransformPoint(_targetObject.transform.position).x);
					// Facing -1, directly behind, gives 0 and centres the marker; facing -0.2
					// gives 0.8 of xOffset toward the object's side.
					float sideAmount = 1f - Mathf.Clamp(Mathf.Abs(facing), -1f, 1f);
					targetTransform.parent = CamSmoothFollow.self.transform;
					targetTransform.localPosition = Vector3.forward + Vector3.up * yOffset + Vector3.right * xOffset * side * sideAmount;
				}
				else
				{
					targetTransform.position = _targetObject.transform.position;
					targetTransform.parent = null;
				}
			}
		}
		else
		{
			// Reached when the label was never initialised or the followed object has been
			// destroyed.
			Debug.Log("Cleaning up label for player id " + _playerID);
			if (targetTransform != null)
			{
				UnityEngine.Object.DestroyImmediate(targetTransform.gameObject);
			}
			UnityEngine.Object.DestroyImmediate(base.gameObject);
		}
	}
}
