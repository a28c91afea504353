/*
 * Lifts a scene object by hoverOffset while the pointer is over it and reports clicks through the
 * callback given to Setup, but only after SetInteractable(true). The raised state is undone on
 * pointer exit, on becoming non-interactable and on disable, each restoring the local position
 * saved when the hover began.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SceneCard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] private float hoverOffset = 0.3f;

    /// <summary>
    /// Starts false, so pointer events are ignored until the card is enabled.
    /// </summary>
    private bool isInteractable = false;
    private bool isHovered = false;
    private Vector3 savedPosition;
    private Action<SceneCard> onClickCallback;

    private Collider2D col2D;

    void Awake()
    {
        col2D = GetComponent<Collider2D>();
    }

    public void Setup(Action<SceneCard> callback)
    {
        onClickCallback = callback;
    }

    public void SetInteractable(bool interactable)
    {
        // Repeated calls with the same value do nothing.
        if (isInteractable == interactable) return;
        
        isInteractable = interactable;
        
        if (!interactable && isHovered)
        {
            transform.localPosition = savedPosition;
            isHovered = false;
        }

        if (col2D != null)
        {
            // With its Collider2D off the object no longer collides, so 2D physics raycasts stop
            // hitting it as well.
            col2D.enabled = interactable;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isInteractable || isHovered) return;
        
        savedPosition = transform.localPosition;
        transform.localPosition = savedPosition + Vector3.up * hoverOffset;
        isHovered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isInteractable || !isHovered) return;
        
        transform.localPosition = savedPosition;
        isHovered = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isInteractable) return;
        
        onClickCallback?.Invoke(this);
    }

    /// <summary>
    /// Restores the saved position so a card disabled mid-hover does not stay raised when enabled
    /// again.
    /// </summary>
    void OnDisable()
    {
        if (isHovered)
        {
            transform.localPosition = savedPosition;
            isHovered = false;
        }
    }
}
