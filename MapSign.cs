/*
 * Draws a rectangular map marker from sprite pieces: an idle fill, a highlight fill, and two
 * borders (select and ground), each built from four edge strips and four corner squares. SetSize
 * lays out every piece for a given width and height. UpdateView shows or hides the fills and
 * borders from the selection and highlight flags, and drops border pieces on sides flagged as
 * joined. SetColor tints the fills and whichever borders the passed flags say are shown.
 */
using UnityEngine;

public class MapSign : MonoBehaviour
{
    public SpriteRenderer idleRenderer;
    public SpriteRenderer highlightRenderer;
    public GameObject selectObj;
    public GameObject groundObj;
    public SpriteRenderer selectRendererL;
    public SpriteRenderer selectRendererR;
    public SpriteRenderer selectRendererU;
    public SpriteRenderer selectRendererD;
    public SpriteRenderer selectRendererLU;
    public SpriteRenderer selectRendererRD;
    public SpriteRenderer selectRendererRU;
    public SpriteRenderer selectRendererLD;
    public SpriteRenderer groundRendererL;
    public SpriteRenderer groundRendererR;
    public SpriteRenderer groundRendererU;
    public SpriteRenderer groundRendererD;
    public SpriteRenderer groundRendererLU;
    public SpriteRenderer groundRendererRD;
    public SpriteRenderer groundRendererRU;
    public SpriteRenderer groundRendererLD;

    /// <summary>
    /// Ground border shows for either state, the select border only when selected. A true side flag
    /// hides that edge; a corner is hidden only when both of its sides are flagged. With up and
    /// left set, U, L and LU go off while RU stays on because right is clear.
    /// </summary>
    public void UpdateView(bool _isSelected, bool _isHighlight, bool _isUp, bool _isDown, bool _isLeft, bool _isRight)
    {
        SetActiveSafe(highlightRenderer.gameObject, _isHighlight);
        SetActiveSafe(selectObj.gameObject, _isSelected);
        SetActiveSafe(groundObj.gameObject, _isSelected || _isHighlight);
        // A hidden border's pieces are left as they were; they are set again on the next call that
        // shows it.
        if (_isSelected)
        {
            selectRendererL.enabled = !_isLeft;
            selectRendererR.enabled = !_isRight;
            selectRendererU.enabled = !_isUp;
            selectRendererD.enabled = !_isDown;
            selectRendererLU.enabled = !_isUp || !_isLeft;
            selectRendererRD.enabled = !_isDown || !_isRight;
            selectRendererRU.enabled = !_isUp || !_isRight;
            selectRendererLD.enabled = !_isDown || !_isLeft;
        }
        if (_isSelected || _isHighlight)
        {
            groundRendererL.enabled = !_isLeft;
            groundRendererR.enabled = !_isRight;
            groundRendererU.enabled = !_isUp;
            groundRendererD.enabled = !_isDown;
            groundRendererLU.enabled = !_isUp || !_isLeft;
            groundRendererRD.enabled = !_isDown || !_isRight;
            groundRendererRU.enabled = !_isUp || !_isRight;
            groundRendererLD.enabled = !_isDown || !_isLeft;
        }
    }

    /// <summary>
    /// Compares activeSelf, not activeInHierarchy, so the object's own flag is what matters even
    /// under an inactive parent; SetActive runs only on a real change.
    /// </summary>
    private void SetActiveSafe(GameObject go, bool active)
    {
        if (go.activeSelf != active)
        {
            go.SetActive(active);
        }
    }

    /// <summary>
    /// The idle and highlight fills are always tinted. A border hidden by the passed flags keeps
    /// its previous color.
    /// </summary>
    public void SetColor(Color _color, bool _isSelected, bool _isHighlight)
    {
        idleRenderer.color = _color;
        highlightRenderer.color = _color;
        if (_isSelected)
        {
            selectRendererL.color = _color;
            selectRendererR.color = _color;
            selectRendererU.color = _color;
            selectRendererD.color = _color;
            selectRendererLU.color = _color;
            selectRendererRD.color = _color;
            selectRendererRU.color = _color;
            selectRendererLD.color = _color;
        }
        if (_isSelected || _isHighlight)
        {
            groundRendererL.color = _color;
            groundRendererR.color = _color;
            groundRendererU.color = _color;
            groundRendererD.color = _color;
            groundRendererLU.color = _color;
            groundRendererRD.color = _color;
            groundRendererRU.color = _color;
            groundRendererLD.color = _color;
        }
    }

    /// <summary>
    /// Every border piece is 0.5 thick and centred 0.25 in from the outer edge. For size (4, 3),
    /// edges sit at x = ±1.75 and y = ±1.25, and LU sits at (-1.75, 1.25).
    /// </summary>
    public void SetSize(Vector2 _size)
    {
        idleRenderer.size = new Vector2(_size.x, _size.y);
        highlightRenderer.size = new Vector2(_size.x, _size.y);

        // Edge strips are 1 shorter than their side, leaving 0.5 at each end for a corner square;
        // size (4, 3) gives side strips of length 2.
        selectRendererL.size = new Vector2(0.5f, _size.y - 1);
        selectRendererL.transform.localPosition = Vector3.left * (_size.x / 2 - 0.25f);
        selectRendererR.size = new Vector2(0.5f, _size.y - 1);
        selectRendererR.transform.localPosition = Vector3.right * (_size.x / 2 - 0.25f);
        // The top and bottom strips put their length, x - 1, in the second component, the same
        // slot the side strips use for length.
        selectRendererU.size = new Vector2(0.5f, _size.x - 1);
        selectRendererU.transform.localPosition = Vector3.up * (_size.y / 2 - 0.25f);
        selectRendererD.size = new Vector2(0.5f, _size.x - 1);
        selectRendererD.transform.localPosition = Vector3.down * (_size.y / 2 - 0.25f);

        // Corner squares are a fixed 0.5 by 0.5 at every size; only their positions follow _size.
        selectRendererLU.size = new Vector2(0.5f, 0.5f);
        selectRendererLU.transform.localPosition = new Vector3(-(_size.x / 2 - 0.25f), _size.y / 2 - 0.25f, 0f);
        selectRendererRD.size = new Vector2(0.5f, 0.5f);
        selectRendererRD.transform.localPosition = new Vector3(_size.x / 2 - 0.25f, -(_size.y / 2 - 0.25f), 0f);
        selectRendererRU.size = new Vector2(0.5f, 0.5f);
        selectRendererRU.transform.localPosition = new Vector3(_size.x / 2 - 0.25f, _size.y / 2 - 0.25f, 0f);
        selectRendererLD.size = new Vector2(0.5f, 0.5f);
        selectRendererLD.transform.localPosition = new Vector3(-(_size.x / 2 - 0.25f), -(_size.y / 2 - 0.25f), 0f);

        // The ground border repeats the select border's layout exactly, so both outlines line up.
        groundRendererL.size = new Vector2(0.5f, _size.y - 1);
        groundRendererL.transform.localPosition = Vector3.left * (_size.x / 2 - 0.25f);
        groundRendererR.size = new Vector2(0.5f, _size.y - 1);
        groundRendererR.transform.localPosition = Vector3.right * (_size.x / 2 - 0.25f);
        groundRendererU.size = new Vector2(0.5f, _size.x - 1);
        groundRendererU.transform.localPosition = Vector3.up * (_size.y / 2 - 0.25f);
        groundRendererD.size = new Vector2(0.5f, _size.x - 1);
        groundRendererD.transform.localPosition = Vector3.down * (_size.y / 2 - 0.25f);

        groundRendererLU.size = new Vector2(0.5f, 0.5f);
        groundRendererLU.transform.localPosition = new Vector3(-(_size.x / 2 - 0.25f), _size.y / 2 - 0.25f, 0f);
        groundRendererRD.size = new Vector2(0.5f, 0.5f);
        groundRendererRD.transform.localPosition = new Vector3(_size.x / 2 - 0.25f, -(_size.y / 2 - 0.25f), 0f);
        groundRendererRU.size = new Vector2(0.5f, 0.5f);
        groundRendererRU.transform.localPosition = new Vector3(_size.x / 2 - 0.25f, _size.y / 2 - 0.25f, 0f);
        groundRendererLD.size = new Vector2(0.5f, 0.5f);
        groundRendererLD.transform.localPosition = new Vector3(-(_size.x / 2 - 0.25f), -(_size.y / 2 - 0.25f), 0f);
    }
}
