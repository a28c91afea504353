/*
 * Eases its object's local position toward a target given by SetTargetPosition plus a fixed
 * offset. ClearTarget holds it where it is.
 */
using UnityEngine;

public class HandFollower : MonoBehaviour
{
    [Header("Настройки движения")]
    [SerializeField] private float smoothSpeed = 8f;
    [SerializeField] private Vector3 offset = new Vector3(0.2f, -0.3f, 0f);
    
    private Vector3 targetLocalPos;
    
    private void Start()
    {
        targetLocalPos = transform.localPosition;
    }
    
    public void SetTargetPosition(Vector3 localPos)
    {
        targetLocalPos = localPos + offset;
    }
    
    public void ClearTarget()
    {
        targetLocalPos = transform.localPosition;
    }
    
    private void Update()
    {
        // Плавное следование
        if (smoothSpeed <= 0)
        {
            transform.localPosition = targetLocalPos;
        }
        else
        {
            // Closes smoothSpeed × deltaTime of the remaining gap each frame. At 8 and 60 fps that
            // is about 13%.
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetLocalPos, smoothSpeed * Time.deltaTime);
        }
    }
}
