using UnityEngine;

// The local player's netplay name: kept in PlayerPrefs, given to Photon as the nickname.
public static class NetplayNames {

	// lower case; Moo_Netplay looks for each inside the name, without spaces, "_" or "."
	public static string[] profanity = new string[] {
		"fuck", "shit", "cunt", "bitch", "bastard", "wanker", "twat", "whore", "slut",
		"asshole", "arsehole", "dickhead", "pussy", "nigger", "nigga", "faggot", "retard", "rapist", "nazi",
	};

	public static bool nameWasSet = false;

	const string prefsKey = "netplayName";
	static string currentName = string.Empty;

	public static void restoreName(){
		currentName = PlayerPrefs.GetString(prefsKey, string.Empty);
		nameWasSet = (currentName != string.Empty);
		PhotonNetwork.playerName = currentName;
	}

	public static void setName(string inName){
		currentName = inName;
		nameWasSet = true;
		PlayerPrefs.SetString(prefsKey, inName);
		PlayerPrefs.Save();
		PhotonNetwork.playerName = inName;
	}

	// the name as it was typed, or as it is shown to players
	public static string getCurrentPlayerName(bool external){
		if (external) {
			return NetplayManager.getExternalName(currentName, true);
		}
		return currentName;
	}

	public static string getExternalName(){
		return getCurrentPlayerName(true);
	}
}
