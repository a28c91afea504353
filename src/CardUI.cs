/*
 * A hand card in the UI that rises by hoverOffset while the pointer is over it and drops back when
 * the pointer leaves. Callers can also select it, which raises it and shows a frame. It passes
 * clicks to OnCardClicked only while interactable, and it can shrink and fade before destroying
 * itself. Hover and selection move the same rectTransform, and each keeps its own saved base
 * position.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] private Image cardImage;
    /// <summary>
    /// Used for both the hover lift and the selection lift, so a card at y=0 rises to y=30 either
    /// way.
    /// </summary>
    [SerializeField] private Vector3 hoverOffset = new Vector3(0, 30f, 0);
    [SerializeField] private GameObject highlightFrame;
    
    [Header("Анимация растворения")]
    [SerializeField] private float dissolveDuration = 0.3f;

    private RectTransform rectTransform;
    /// <summary>
    /// Starts false, so the card ignores hover and clicks until SetInteractable(true) is called.
    /// </summary>
    private bool isInteractable;
    private bool isHovered;
    private bool isSelected;
    private Vector3 savedPosition;
    private Vector3 selectedSavedPosition;
    public Action<CardUI> OnCardClicked;
    public AudioSource cardTick;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void SetCardSprite(Sprite sprite)
    {
        cardImage.sprite = sprite;
    }

    public void SetHighlight(bool on)
    {
        if (highlightFrame) highlightFrame.SetActive(on);
    }

    public void Select()
    {
        if (isSelected) return;
        // Restoring the hover base first keeps the lifts from stacking: a hovered card at y=30
        // over a base of 0 ends selected at y=30, not 60.
        if (isHovered) 
        {
            rectTransform.localPosition = savedPosition;
            isHovered = false; 
        }
        selectedSavedPosition = rectTransform.localPosition;
        rectTransform.localPosition += hoverOffset;
        isSelected = true;
        if (highlightFrame) highlightFrame.SetActive(true);
    }

    public void Deselect()
    {
        if (!isSelected) return;
        rectTransform.localPosition = selectedSavedPosition;
        isSelected = false;
        if (highlightFrame) highlightFrame.SetActive(false);
    }

    public void SetInteractable(bool interactable)
    {
        if (isInteractable == interactable) return;
        isInteractable = interactable;
        if (!interactable)
        {
            if (isHovered)
            {
                rectTransform.localPosition = savedPosition;
                isHovered = false;
            }
            if (isSelected) Deselect();
        }
    }

    public void OnPointerEnter(PointerEventData eventData) //при наведении вверх
    {
        if (!isInteractable || isSelected || isHovered) return;
        savedPosition = rectTransform.localPosition;
        rectTransform.localPosition = savedPosition + hoverOffset;
        cardTick.Play();
        isHovered = true;
        // Draws the hovered card above its siblings; leaving it does not undo the order.
        transform.SetAsLastSibling();
    }

    public void OnPointerExit(PointerEventData eventData) //при уходе курсора обратно
    {
        if (!isInteractable || !isHovered || isSelected) return;
        rectTransform.localPosition = savedPosition;
        isHovered = false;
    }

    public void OnPointerClick(PointerEventData eventData) //при нажатии
    {
        Debug.Log($"[CardUI] PointerClick. Interactable = {isInteractable}");
        if (isInteractable)
            OnCardClicked?.Invoke(this);
    }
    
    public void PlayDissolve()
    {
        StartCoroutine(DissolveCoroutine());
    }

    private IEnumerator DissolveCoroutine()
    {
        // Clears the flags without restoring positions, so the card fades where it stands and
        // takes no more input.
        isInteractable = false;
        isSelected = false;
        isHovered = false;

        Vector3 originalScale = transform.localScale;
        Color originalColor = cardImage.color;

        float elapsed = 0;

        while (elapsed < dissolveDuration)
        {
            elapsed += Time.deltaTime;
            // On the last frame t can pass 1, but both Lerps clamp it, so scale and alpha end at
            // zero. With 0.3 s and 0.1 s frames, t runs 0.33, 0.67, 1.0.
            float t = elapsed / dissolveDuration;

            transform.localScale = Vector3.Lerp(originalScale, Vector3.zero, t);

            Color c = cardImage.color;
            c.a = Mathf.Lerp(originalColor.a, 0, t);
            cardImage.color = c;

            yield return null;
        }

        Destroy(gameObject);
    }
    /// <summary>
    /// Only a hover lift is undone here; a selection stays raised.
    /// </summary>
    private void OnDisable() //если анимация активации началась после наведения
    {
        if (isHovered)
        {
            rectTransform.localPosition = savedPosition;
            isHovered = false;
        }
    }
}
