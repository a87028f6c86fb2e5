/*
 * Reusable dialog in an OK form or a Yes/No form. A prepare call stores the callbacks, sets the
 * texts and activates only the matching buttons; buttonPressed pops the box down first and then
 * calls the callback that matches the pressed button's string.
 */
using UnityEngine;

public class Moo_MessageBox : MooMenu {
    
	public okFunction current_ok_function, current_no_function, current_yes_function;
	public MooButton btn_yes, btn_no, btn_ok;
	public UILabel lbl_yes, lbl_no, lbl_ok;
	public UILabel title;
	public UILabel body;

	public override void safeUpdate (){
		
	}

	/// <summary>
	/// Closing happens before any callback runs, and each string is checked on its own.
	/// </summary>
	public override void buttonPressed (string inString){
		base.buttonPressed (inString);
		popDown (false);
		if (inString == "yes") {
			current_yes_function ();
		}
		if (inString == "no") {
			current_no_function ();
		}
		if (inString == "ok") {
			current_ok_function ();
		}
	}

	/// <summary>
	/// Clears the yes/no callbacks. Any optionalOK other than the sentinel "empty" renames the OK
	/// button's GameObject.
	/// </summary>
	public void prepareOKBox(string inTitle, string inMessage, okFunction inOKFunction, string okText, string optionalOK = "empty"){
        GoogleAnalytics.Instance.LogScreen("MessageBox - OK");

        current_no_function = null;
		current_yes_function = null;
		current_ok_function = inOKFunction;
		lbl_ok.text = okText;
		title.text = inTitle;
		body.text = inMessage;
		if (optionalOK != "empty"){
			btn_ok.gameObject.name = optionalOK;
		}
		btn_no.gameObject.SetActive (false);
		btn_yes.gameObject.SetActive (false);
		btn_ok.gameObject.SetActive (true);
	}

    /// <summary>
    /// Clears the OK callback; each optional name other than "empty" renames its button's
    /// GameObject.
    /// </summary>
    public void prepareYesNoBox(string inTitle, string inMessage, okFunction inNoFunction, string noText, okFunction inYesFunction, string yesText, string optionalNo = "empty", string optionalYes = "empty"){
        GoogleAnalytics.Instance.LogScreen("MessageBox - YesNo");
        current_no_function = inNoFunction;
		current_yes_function = inYesFunction;
		current_ok_function = null;
		lbl_no.text = noText;
		lbl_yes.text = yesText;
		title.text = inTitle;
		body.text = inMessage;

		if ( optionalNo != "empty"){
			btn_no.gameObject.name = optionalNo;
		}
		if ( optionalYes != "empty"){
			btn_yes.gameObject.name = optionalYes;
		}
		btn_no.gameObject.SetActive (true);
		btn_yes.gameObject.SetActive (true);
		btn_ok.gameObject.SetActive (false);
	}

	
	/// <summary>
	/// Parameterless callback type shared by all three buttons.
	/// </summary>
	public delegate void okFunction ();
}
