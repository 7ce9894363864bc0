/*
 * Asset holding a tagged conversation as an ordered array of exchanges, each an opening line with
 * yes and no replies.
 */
using static GameManager;
using UnityEngine;

[CreateAssetMenu(fileName = "TextCartridge", menuName = "CustomScriptables/TextCartridge")]
public class TextCartridge : ScriptableObject
{
    public string tag;
    public CallAndResponse[] chatConversation;
}

[System.Serializable]
public class CallAndResponse
{
    [Tooltip("you, her, pc, event")]
    public WordData initialSpeak;
    public WordData youRespondYes;
    public WordData youRespondNo;
    /// <summary>
    /// New exchanges start with this set to true.
    /// </summary>
    public bool calledByYesClick = true;
}
