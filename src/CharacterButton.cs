/*
 * One button in the character select grid. Setup links it to a character and its owning
 * CharacterSelect, optionally adds a centred head sprite, and reskins the button. Select forwards
 * presses to the owner, and Update pulses a highlight while that character is the owner's current
 * pick.
 */
using UnityEngine;

public class CharacterButton : MonoBehaviour
{
    [SerializeField]
    private GameObject _highlight;

    private CharacterSelect _characterSelect;
    private PlayerCharacter _character;

    /// <summary>
    /// Merges the world bounds of every renderer under obj into one box; with no renderers it
    /// returns a zero-size box at the origin.
    /// </summary>
    private Bounds GetRenderBounds(GameObject obj)
    {
        var found = false;
        var finalBounds = new Bounds(Vector3.zero, Vector3.zero);
        foreach (var rend in obj.GetComponentsInChildren<Renderer>())
        {
            if (!found)
            {
                found = true;
                finalBounds = rend.bounds;
            }
            else
            {
                finalBounds.SetMinMax(Vector3.Min(finalBounds.min, rend.bounds.min), Vector3.Max(finalBounds.max, rend.bounds.max));
            }
        }
        return finalBounds;
    }

    public void Setup(PlayerCharacter character, CharacterSelect characterSelect)
    {
        _characterSelect = characterSelect;
        _character = character;

        if (character.replacementHead != null)
        {
            var headSprite = character.replacementHead.InstantiateHeadSprite(Vector3.zero, Quaternion.identity);
            headSprite.transform.parent = transform;
            headSprite.transform.localScale = new Vector3(75.0f, 75.0f, 75.0f);
            var bounds = GetRenderBounds(headSprite);
            // Offsetting by the negated bounds centre moves the head's visual centre onto the
            // button's origin, and z is set to -10.
            headSprite.transform.localPosition = new Vector3(-bounds.center.x, -bounds.center.y, -10.0f);
        }

        GetComponent<Skinable>().Reskin(_character);
    }

    void Start()
    {
        _highlight.SetActiveRecursively(false);
    }

    public void Select()
    {
        // Until Setup has run there is no owner, so presses are ignored and Update does nothing.
        if (_characterSelect != null)
        {
            _characterSelect.Select(_character);
        }
    }

    void Update()
    {
        if (_characterSelect != null)
        {
            _highlight.SetActiveRecursively(_characterSelect.IsSelected(_character));
            Color c = _highlight.GetComponent<PackedSprite>().Color;
            // Alpha oscillates between 0.5 and 1.0 at 10 radians per second, about 1.6 pulses per
            // second.
            c.a = Mathf.Sin(Time.timeSinceLevelLoad * 10f) * 0.25f + 0.75f;
            _highlight.GetComponent<PackedSprite>().Color = c;
        }
    }
}
