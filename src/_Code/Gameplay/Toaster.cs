using UnityEngine;
using System.Collections.Generic;

// The achievement toast: CheevieManager calls doToast when a cheevie unlocks; the toast shows its labels for a
// while, then hides. Toasts that come while one is showing wait their turn.
public class Toaster : MonoBehaviour
{
	public static Toaster Instance;

	public GameObject toastObject;
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public float showTime = 3f;

	float timeLeft = 0;
	Queue<string[]> pending = new Queue<string[]>();

	void Awake()
	{
		Instance = this;
		if( toastObject != null )
		{
			toastObject.SetActive( false );
		}
	}

	// empty strings stand for the default title ("Achievement unlocked!") and the cheevie's own name
	public static void doToast( CheevieManager.CHEEVIE_TYPES inType, string inTitle, string inDescription )
	{
		if( Instance == null ) return;

		string title = string.IsNullOrEmpty( inTitle ) ? "Achievement unlocked!" : inTitle;
		string description = string.IsNullOrEmpty( inDescription ) ? CheevieManager.nameForCheevie( inType ) : inDescription;

		Instance.pending.Enqueue( new string[] { title, description } );
		if( Instance.timeLeft <= 0 )
		{
			Instance.showNext();
		}
	}

	void showNext()
	{
		string[] toast = pending.Dequeue();

		if( titleLabel != null ) titleLabel.text = toast[0];
		if( descriptionLabel != null ) descriptionLabel.text = toast[1];
		if( toastObject != null ) toastObject.SetActive( true );

		timeLeft = showTime;
	}

	void Update()
	{
		if( timeLeft <= 0 ) return;

		timeLeft -= Time.unscaledDeltaTime;
		if( timeLeft <= 0 )
		{
			timeLeft = 0;
			if( pending.Count > 0 )
			{
				showNext();
			}
			else if( toastObject != null )
			{
				toastObject.SetActive( false );
			}
		}
	}
}
