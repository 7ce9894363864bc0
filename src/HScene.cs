/*
 * Asset data pairing a tag with a sprite and hint strings, creatable from Unity's asset menu.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "HScene", menuName = "CustomScriptables/HScene")]
public class HScene : ScriptableObject
{
    public string tag;
    public Sprite hSceneImage;
    public string[] howToGetHint;
}
