/*
 * A menu button for a netplay room that reads its state from the NetplayButtons component on the
 * same object, passes that room's name on when clicked, and copies its label text whenever that
 * state asks for it.
 */
using UnityEngine;

public class MooNetButton : MooButton {

	public NetplayButtons myNetplay;
	public UILabel topLabel;
	public UILabel bottomLabel;

	public void Awake ()
	{
		myNetplay = this.gameObject.GetComponent<NetplayButtons>();
	}
	
	public void Start () 
	{
		myNetplay = this.gameObject.GetComponent<NetplayButtons>();
	}
	
	
	void OnClick()
	{
		if(myNetplay.isEnabled)
		{
			SoundHandler.playClip(SoundHandler.Sounds.letsgo);
			Moo_Netplay.self.roomButton(myNetplay.roomName);
		}
		else
		{
			SoundHandler.playClip(SoundHandler.Sounds.clip_smash);
		}
	}

	public void Update()
	{
		// The flag is cleared before the labels are copied, so each change is written to the
		// labels only once.
		if(myNetplay.requiresUpdate)
		{
			myNetplay.requiresUpdate = false;
			topLabel.text = myNetplay.topLabel;
			bottomLabel.text = myNetplay.bottomlabel;
		}
	}
	
	
}
