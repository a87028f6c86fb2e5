/*
 * Keeps two fixed lists of preset chat phrases, a general set and one for the end of a game, and
 * maps a phrase to its position in the general list and back, so a phrase can travel as a small
 * integer.
 */
#region big using lists

using UnityEngine;

#endregion

public class NetplayChatStrings : MonoBehaviour
{
    #region chatLines
    //All CHATLINES are STATIC <<<<<<<<<<<------!!!

    //ONLY APPEND TO THESE LISTS!

    static readonly string[] chatLines = new string[]
    {
"Hello!",
"Goodbye!",
"Stop!",
"Yes!",
"No!",
"OK!",
"Wait!",
"Come back!",
"Follow me!",
"Can't catch me!",
"Can you find me?",
"Ready?",
"I'll wait!",
"Woo!",
        
    };

    /// <summary>
    /// Only reachable through altValues; getString and getIndex look at chatLines alone.
    /// </summary>
    static readonly string[] endGameChatLines = new string[]
    {
"Good Game!",
"You're good!",
"So close!",
"Well done!",
"Next time!",
"No fair!",
":D",
":(",
"Again!",
"OK",
"No!",
"Woo!",
    };      
    #endregion

#region user interface

    const string errorIndexLow = "Negative Index Error!";
    const string errorIndexHi  = "High Index error!";

    /// <summary>
    /// Both getters return the static arrays themselves, not copies.
    /// </summary>
    public static string[] allValues {
        get {
            return chatLines;
        }
    }
    public static string[] altValues {
        get {
            return endGameChatLines;
        }
    }
        static public string getString (int index)
    {
        if(index < 0)
        {
            return errorIndexLow;
        }
        // Example: chatLines holds 14 phrases, so index 14 gives errorIndexHi instead of throwing.
        if(index >= chatLines.Length)
        {
            return errorIndexHi;
        }
        return chatLines[index];
    }
    static public int getIndex(string inString)
    {        
        // Exact match; the first hit wins, and -1 means not found.
        for(int i=0;i<chatLines.Length;i++)
        {
            if(chatLines[i] == inString)
            {
                return i;
            }
        }
        return -1;
    }
    #endregion

}
