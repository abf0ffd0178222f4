/*
 * Pooled UI text that shows a signed point change, rises 50 units while fading out over 1.5
 * seconds, and then returns itself to its pool. Initialize must set the pool before an animation
 * ends.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class ScorePopup : MonoBehaviour, IPoolable
{
    private ObjectPool _pool;
    private TMP_Text _text;
    private RectTransform _rectTransform;

    private void Awake()
    {
        _text = GetComponent<TMP_Text>();
        _rectTransform = GetComponent<RectTransform>();
    }

    public void Initialize(ObjectPool pool)
    {
        _pool = pool;
    }

    public void Configure(params object[] parameters)
    {
        // With no parameters the popup is left unchanged and never animates or returns itself.
        if (parameters.Length < 1)
        {
            return;
        }

        int points = (int)parameters[0];
        // Zero and positive values get a plus sign and green, e.g. 3 shows "+3"; negatives show
        // their own minus sign in red. The first parameter must be a boxed int or the cast throws.
        _text.text = $"{(points >= 0 ? "+" : "")}{points}";
        _text.color = points >= 0 ? Color.green : Color.red;
        StartCoroutine(AnimatePopup());
    }

    private IEnumerator AnimatePopup()
    {
        float duration = 1.5f;
        float elapsed = 0f;

        Vector3 startPosition = _rectTransform.anchoredPosition;
        Vector3 targetPosition = startPosition + new Vector3(0, 50, 0);
        Color startColor = _text.color;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // t grows from near 0 to about 1; Lerp clamps it, and alpha 1 - t fades the text out
            // over the same span.
            float t = elapsed / duration;
            _rectTransform.anchoredPosition = Vector3.Lerp(startPosition, targetPosition, t);
            _text.color = new Color(startColor.r, startColor.g, startColor.b, 1 - t);
            yield return null;
        }
        
        // Hands the object back for reuse once the fade has finished.
        _pool.ReturnObject(gameObject);
    }
}
