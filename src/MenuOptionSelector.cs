/*
 * Cycles an image through the PlayerShape values other than None and shows the sprite that matches
 * the current shape.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuOptionSelector : MonoBehaviour
{
    [SerializeField]
    private Image _optionImage;
    [SerializeField]
    private PlayerShape _currentShape = PlayerShape.Circle;
    [SerializeField]
    private Sprite[] _shapeSprites;

    PlayerShape[] _validShapes;

    void Awake()
    {
        _validShapes = (PlayerShape[])System.Enum.GetValues(typeof(PlayerShape));
        _validShapes = System.Array.FindAll(_validShapes, shape => shape != PlayerShape.None);
        UpdateVisual();
    }

    public void ChangeOption(int direction) // -1 or 1
    {
        // The new index adds the length before the modulo so it stays non-negative: with three
        // shapes, index 0 and direction -1 give (0 - 1 + 3) % 3 = 2.
        int currentIndex = System.Array.IndexOf(_validShapes, _currentShape);

        // Calculate the new index
        int newIndex = (currentIndex + direction + _validShapes.Length) % _validShapes.Length;

        // Update the current shape
        _currentShape = _validShapes[newIndex];

        UpdateVisual();
    }

    private void UpdateVisual()
    {
        // Update visual
        if (_optionImage != null)
        {
            // The sprite index is the enum's integer value minus one, so the sprite array must
            // list shapes in enum order starting from the value 1.
            _optionImage.sprite = _shapeSprites[((int)_currentShape) - 1];
        }
    }

}
