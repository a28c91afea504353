/*
 * Turns a mirror sprite into a one-shot drawing on click. Start remembers the current sprite and
 * lays a white child cover over it. The first click swaps in drawnSprite and fades the cover out
 * through FadeCoverRoutine. ResetMirror brings back the original sprite and an opaque cover, so
 * the mirror can be clicked again.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Collider2D))]
public class MirrorClickDraw : MonoBehaviour
{
    [Header("Спрайт, который появится после нажатия")]
    [SerializeField] private Sprite drawnSprite;

    [Header("Настройки анимации проявления")]
    [SerializeField] private float revealDuration = 1.5f;
    [SerializeField] private AnimationCurve alphaCurve = AnimationCurve.Linear(0, 1, 1, 0);

    private SpriteRenderer spriteRenderer;
    private Sprite originalSprite;
    private GameObject coverObject;
    private SpriteRenderer coverRenderer;
    /// <summary>
    /// Blocks further clicks from restarting the fade until ResetMirror clears it.
    /// </summary>
    private bool revealed = false;

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogError("MirrorClickDraw: требуется SpriteRenderer на объекте!");
            enabled = false;
            return;
        }

        originalSprite = spriteRenderer.sprite;
        CreateCover();   // создаём белое прикрытие поверх зеркала
    }

    // Создание белого прикрытия
    private void CreateCover()
    {
        // Создаём дочерний объект-прикрытие
        coverObject = new GameObject("FadeCover");
        coverObject.transform.SetParent(transform);
        coverObject.transform.localPosition = Vector3.zero;
        coverObject.transform.localRotation = Quaternion.identity;
        coverObject.transform.localScale = Vector3.one;

        coverRenderer = coverObject.AddComponent<SpriteRenderer>();
        // A 1x1 white texture made into a sprite; the renderer's color tints it, so only its alpha
        // needs to change during the fade.
        Texture2D tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, Color.white);
        tex.Apply();
        coverRenderer.sprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        coverRenderer.color = Color.white;
        coverObject.transform.localScale = transform.localScale;
        // The small negative z offset keeps the cover at its own depth instead of sharing the
        // mirror's.
        coverObject.transform.localPosition = new Vector3(0, 0, -0.01f);
    }

    // Срабатывает при клике (работает с Collider2D, который есть на объекте)
    private void OnMouseDown()
    {
        // With no drawnSprite assigned, clicks do nothing and the cover stays up.
        if (!revealed && drawnSprite != null)
        {
            // Немедленно меняем основной спрайт на нарисованный
            spriteRenderer.sprite = drawnSprite;
            revealed = true;
            StartCoroutine(FadeCoverRoutine());
        }
    }

    // Плавное уменьшение альфа-канала у прикрытия
    private IEnumerator FadeCoverRoutine()
    {
        float elapsed = 0f;
        Color coverColor = coverRenderer.color;

        // With the default curve (alpha 1 at t 0, 0 at t 1) and 1.5 s, alpha is 0.5 after 0.75 s.
        // The last frame can evaluate t above 1, so the color is set fully clear after the loop.
        while (elapsed < revealDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / revealDuration;
            float alpha = alphaCurve.Evaluate(t);
            coverColor.a = alpha;
            coverRenderer.color = coverColor;
            yield return null;
        }

        coverRenderer.color = new Color(1, 1, 1, 0); // окончательно прозрачное
        coverObject.SetActive(false); // можно скрыть для оптимизации
    }

    // Возвращает зеркало к начальному виду
    public void ResetMirror()
    {
        if (originalSprite != null)
            spriteRenderer.sprite = originalSprite;
        revealed = false;
        // Stops a running fade, which would hide the cover again.
        StopAllCoroutines();
        coverObject.SetActive(true);
        coverRenderer.color = Color.white;
    }
}
