using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Attached to inspectable or collectible objects, such as artwork or items in range of the player.
/// </summary>
public class CurioScript : MonoBehaviour
{
    public bool identified;
    public Sprite undiscoveredSprite; // Displayed only when !triggered
    public Sprite unidentifiedSprite; // Displayed only when triggered;
    public Sprite identifiedSprite; // Displayed only when identified;
    public TextCartridge identifyText; // Display this when triggered (Big text *and Cartridge* - ex: "Dirt, *Click for more information*)
    public TextCartridge interactionText; // Display this when interacted (Big text. - ex: "Dirt: Brown dirt.")
    public AudioClip interactionSound; // Play this sound when interacted
    public SpriteRenderer displaySprite; // required
    public string tagIdent = "untagged"; // Inspection ID, used for setting flags or giving items.
    /// <summary>
    /// Any other value is a remaining count; -1 means the curio never runs out.
    /// </summary>
    public int uses = 1; // -1 for INFINITE
    public bool autoInteract = true;
    public HScene hScene;
    public CircleCollider2D circleCollider;

    /// <summary>
    /// Runs in the editor only, every scene repaint.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        if (unidentifiedSprite == null && identifiedSprite == null)
        {
            // The outline is drawn only while both state sprites are unset, so the trigger range
            // stays visible in the editor; circleCollider must be assigned or this throws in the
            // scene view.
            Gizmos.DrawWireSphere(transform.position, circleCollider.radius);
        }
    }
}
