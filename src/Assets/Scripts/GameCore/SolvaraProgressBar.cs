/*
 * Scales a sliced sprite's width by a clamped 0..1 value to draw a progress bar, with an optional
 * background whose width can be set at the same time.
 */
using UnityEngine;

public class SolvaraProgressBar : SolvaraMonoBehaviour
{
    public tk2dSlicedSprite slicedSpriteBar;
    [SerializeField] private tk2dSlicedSprite _slicedSpriteBackground;

    private float _value = 1f;
    private float _fillWidth = -1f; // width of the bar when full, read from the prefab until set

    public float Value
    {
        get { return _value; }
        set
        {
            _value = Mathf.Clamp01(value);
            UpdateBar();
        }
    }

    public void SetWidth(float width)
    {
        // Only the background's x is changed; its height stays as it is, and the fill is then set
        // to the same full width.
        _slicedSpriteBackground.dimensions = new Vector2(width, _slicedSpriteBackground.dimensions.y);
        SetWidthFill(width);
    }

    public void SetWidthFill(float width)
    {
        _fillWidth = width;
        UpdateBar();
    }

    private void UpdateBar()
    {
        // The full width is taken lazily from the bar sprite's current x, so the first update must
        // run while the bar is still drawn at full width (value starts at 1). Example: full width
        // 200 and Value 0.25 give a bar 50 wide.
        if (_fillWidth < 0f)
        {
            _fillWidth = slicedSpriteBar.dimensions.x;
        }
        slicedSpriteBar.dimensions = new Vector2(_fillWidth * _value, slicedSpriteBar.dimensions.y);
    }
}
