/*
 * Moves its object along x to track the mouse, keeping y and z and clamping x to minX..maxX. In UI
 * mode, Start caches the parent RectTransform and Update maps the mouse into that parent's local
 * space. Otherwise Update projects the mouse into world space through the main camera.
 */
using UnityEngine;

public class FollowMouseX : MonoBehaviour
{
    [Header("Режим работы")]
    [SerializeField] private bool isUI;
    
    [Header("Ручные границы (если нужны)")]
    [SerializeField] private float minX = -500f;
    [SerializeField] private float maxX = 500f;
    
    private Camera cam;
    private RectTransform parentRect;

    void Start()
    {
        cam = Camera.main;
        
        if (isUI)
        {
            // Local coordinates are measured in the parent rect, so setting localPosition.x puts
            // the object under the cursor in the parent's space.
            parentRect = transform.parent?.GetComponent<RectTransform>();
            
            if (parentRect == null)
            {
                Debug.LogWarning("FollowMouseX: isUI включён, но родитель не RectTransform.");
            }
            // An overlay canvas converts screen points without a camera.
            else if (parentRect.GetComponentInParent<Canvas>()?.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                cam = null;
            }
        }
    }

    void Update()
    {
        Vector2 mousePos = Input.mousePosition;
        float mouseX;
        
        // If UI mode is on but no parent RectTransform was found, the world-space branch below
        // runs instead.
        if (isUI && parentRect != null)
        {
            // UI-режим для Canvas
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                parentRect,
                mousePos,
                cam,
                out Vector2 localPoint
            );
            mouseX = localPoint.x;
            
            // Ограничиваем вручную
            mouseX = Mathf.Clamp(mouseX, minX, maxX);
            
            Vector3 pos = transform.localPosition;
            pos.x = mouseX;
            transform.localPosition = pos;
        }
        else
        {
            // 3D-режим (SpriteRenderer, MeshRenderer и т.д.)
            mouseX = cam.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, -cam.transform.position.z)).x;
            
            // Ограничиваем вручную
            mouseX = Mathf.Clamp(mouseX, minX, maxX);
            
            // The depth passed above is minus the camera's z. A camera at z = -10 gives depth 10,
            // so the x read is where the cursor meets the plane 10 units in front of the camera.
            Vector3 pos = transform.position;
            pos.x = mouseX;
            transform.position = pos;
        }
    }
}
