/*
 * Builds the room-browser list by cloning a template button once for each room that belongs to
 * this game, stacking the clones below it, and filling each with a name line, a player-count line
 * and a join flag. Labels use the colour markup "[RRGGBB]text[-]", built from the tag constants
 * and colour helpers at the end of the file. The clones only receive their data here, and
 * requiresUpdate is set so that they apply that data after activation. Each rebuild first destroys
 * the previous clones, which are tracked in a static list.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetplayButtons : MonoBehaviour
{
    public float ySpacing = 40;

    /// <summary>
    /// Set on each fresh clone so that it knows the label and enable fields have new values to
    /// apply.
    /// </summary>
    [HideInInspector]
    public bool requiresUpdate = false;
    [HideInInspector]
    public bool isEnabled = false;
    [HideInInspector]
    public string topLabel = "Loading...";
    [HideInInspector]
    public string bottomlabel = "Loading...";
    [HideInInspector]
    public string roomName = string.Empty;

    /// <summary>
    /// Holds the clones built by the last duplicateButton call, so the next call can destroy them.
    /// </summary>
    public static List<NetplayButtons> currentButtonList = new List<NetplayButtons>();

    public static void clearButtons()
    {
        foreach (NetplayButtons b in currentButtonList)
        {
            // DestroyImmediate removes the objects at once, before new clones are made in the same
            // frame.
            DestroyImmediate(b.gameObject);
        }

        currentButtonList = new List<NetplayButtons>();
    }

    /// <summary>
    /// Returns false only when no rooms are listed at all; true can still mean no buttons were made
    /// if every room belongs to another game.
    /// </summary>
    public static bool duplicateButton(NetplayButtons sourceButton, float yOffset)
    {
        clearButtons();

        int howManyRooms = NetplayManager.numRoomsAvailable();
        if (howManyRooms == 0)
        {
            return false;
        }

        RoomInfo[] allRooms = NetplayManager.getRoomList();
        // Loops over the first howManyRooms entries of the room list, so that count and the array
        // have to describe the same rooms.
        for (int i = 0; i < howManyRooms; i++)
        {
            if (!NetplayManager.roomBelongsToThisGame(allRooms[i]))
            {
                continue;
            }

            // instantiate an exact copy
            GameObject newButtonObject = Instantiate(sourceButton.gameObject);
            NetplayButtons newButton = newButtonObject.GetComponent<NetplayButtons>();
            currentButtonList.Add(newButton);

            newButtonObject.transform.parent = sourceButton.transform.parent;
            newButtonObject.transform.localPosition = sourceButton.transform.localPosition;
            newButtonObject.transform.localScale = sourceButton.transform.localScale;
            // Each clone sits one yOffset below the previous, starting half a step below the
            // template, e.g. with 40 the clones are placed 20, 60 and 100 units down.
            newButton.transform.localPosition += Vector3.up * (-yOffset * (currentButtonList.Count - 1) + (-yOffset * .5f));

            // set the data for the button!
            RoomInfo curRoom = allRooms[i];

            bool isEnabled = false;
            string topLabel = "error!";
            string bottomLabel = "error!";
            string roomName = "name";

            if (curRoom != null)
            {
                bool isFull = (curRoom.PlayerCount == curRoom.MaxPlayers);
                string roomActualName = NetplayManager.getExternalRoomName(curRoom.Name);

                // The game mode is read from tags in the room name, and the later checks override
                // the earlier ones, so a name with both the race and scavenger tags shows Race.
                bool isScavenger = (curRoom.Name.IndexOf("[isScavenger]") > -1);
                bool isGather = (curRoom.Name.IndexOf("[isGather]") > -1);
                bool isRace = (curRoom.Name.IndexOf("[isRace]") > -1);

                // Rooms with no mode tag are labelled Freeplay.
                string gameModePrepend = "[FFFF88](Freeplay)[-]  ";
                if (isScavenger) { gameModePrepend = "[88FFFF](Scavenger)[-]  "; }
                if (isGather) { gameModePrepend = "[88FFFF](Gatherer)[-]  "; }
                if (isRace) { gameModePrepend = "[88FFFF](Race)[-]  "; }

                // A room counts as full only when the player count exactly equals the maximum.
                if (isFull)
                {
                    // room is full
                    isEnabled = false;

                    topLabel = red(roomActualName + " (Full)");
                    bottomLabel = gameModePrepend + "Players: " + red(curRoom.playerCount.ToString()) + white("/") + red(curRoom.maxPlayers.ToString());
                    // Full rooms are disabled, and their room name is replaced with "Random " plus
                    // a number instead of the real name.
                    roomName = "Random " + UnityEngine.Random.Range(0, 99999999);
                }
                else
                {
                    // room is fine
                    isEnabled = true;

                    topLabel = roomActualName + TT.green(" (OK!)");
                    bottomLabel = gameModePrepend + "Players: " + green(curRoom.playerCount.ToString()) + white(" / ") + green(curRoom.maxPlayers.ToString());
                    roomName = curRoom.name;
                }
            }
            else
            {
                Debug.LogError("NetplayButtons: Couldn't get info for room id " + i);
            }

            // "next frame" we'll have the gameObject active, but no colours or text
            newButton.isEnabled = isEnabled;
            newButton.topLabel = topLabel;
            newButton.bottomlabel = bottomLabel;
            newButton.requiresUpdate = true;
            newButton.roomName = roomName;
            // The clone is activated last, after all its fields are set.
            newButtonObject.SetActive(true);
        }

        return true;
    }

    /// <summary>
    /// Markup tags: an opening "[" plus hex colour plus "]", and "[-]" to close it.
    /// </summary>
    public const string startTag = "[";
    public const string endStartTag = "]";
    public const string closeTag = "[-]";

    public static string blue(string inString)
    {
        return startTag + "DFC960" + endStartTag + inString + closeTag;
    }

    public static string black(string inString)
    {
        return startTag + "000000" + endStartTag + inString + closeTag;
    }

    public static string white(string inString)
    {
        return startTag + "FFFFFF" + endStartTag + inString + closeTag;
    }

    public static string slate(string inString)
    {
        return startTag + "181818" + endStartTag + inString + closeTag;
    }

    public static string grey(string inString)
    {
        return startTag + "666666" + endStartTag + inString + closeTag;
    }

    public static string green(string inString)
    {
        return startTag + "40EE40" + endStartTag + inString + closeTag;
    }

    public static string red(string inString)
    {
        return startTag + "F83636" + endStartTag + inString + closeTag;
    }
}
