/*
 * Fills a popup list with preset chat phrases, taking the end-of-game set when endGameMode is on
 * and the normal set otherwise, and sends the chosen phrase when the list changes. Sends are
 * limited to one every three seconds per component and only happen online; otherwise a local
 * notice goes to the chat box instead.
 */
using UnityEngine;

[RequireComponent(typeof(UIPopupList))]
public class NetplayChat : MonoBehaviour
{
    public static NetplayChat Instance;

    public bool endGameMode;

    public UIPopupList uiList;

    private float _timeOfLastMessage;

    public void Start()
    {
        if (uiList == null) { uiList = GetComponent<UIPopupList>(); }
        // The list is emptied first so that the presets are never added twice.
        uiList.Clear();
        if (!endGameMode)
        {
            foreach (string s in NetplayChatStrings.allValues)
            {
                uiList.AddItem(s);
            }
        }
        else
        {
            foreach (string s in NetplayChatStrings.altValues)
            {
                uiList.AddItem(s);
            }
        }
    }

    public void listUpdated()
    {
        if (NetplayManager.onlineMode)
        {
            // Rate limit: after a send at 10 seconds, the next send is accepted only after 13
            // seconds; earlier attempts print a local warning and do not reset the timer.
            if (Time.time > _timeOfLastMessage + 3.0f)
            {
                _timeOfLastMessage = Time.time;
                NetplayDispatcher.pushOutgoingString(uiList.value);
            }
            else
            {
                NetplayChatBox.addLine(NetplayButtons.red("[LOCAL]:") + "Sending too fast!");
            }
        }
        else
        {
            NetplayChatBox.addLine("Go online to chat...");
        }
    }

    public static void sendTestMessage()
    {
        NetplayChatBox.addLine("TEST MESSAGE! " + System.DateTime.Now.ToString());
    }
}
