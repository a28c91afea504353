/*
 * Paints a soft round brush into a runtime texture that serves as the SpriteMask's sprite, so the
 * mask's shape grows where the mouse scratches. Start builds a fully transparent texture the size
 * of drawingRenderer's sprite texture and assigns it to the mask. The mouse callbacks turn the
 * cursor into texture pixels and ProcessDraw raises alpha around that point. With
 * drawOnlyWhenPressed, painting happens between press and release; otherwise hovering alone
 * paints.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class ScratchReveal : MonoBehaviour
{
    [Header("Дочерние объекты")]
    [SerializeField] private SpriteMask mask;
    [SerializeField] private SpriteRenderer drawingRenderer;

    [Header("Настройки кисти")]
    [SerializeField] private int brushSize = 30;
    [SerializeField] private float brushHardness = 0.8f;
    [SerializeField] private bool drawOnlyWhenPressed = true;

    private Texture2D maskTexture;
    private int texWidth;
    private int texHeight;
    private Vector2 lastDrawPos;
    private bool isDrawing = false;

    void Start()
    {
        if (mask == null || drawingRenderer == null)
        {
            Debug.LogError("ScratchReveal: Назначьте mask и drawingRenderer!");
            enabled = false;
            return;
        }

        Sprite sprite = drawingRenderer.sprite;
        if (sprite == null)
        {
            Debug.LogError("ScratchReveal: У drawingRenderer не назначен спрайт!");
            enabled = false;
            return;
        }

        // Sizing the mask from the sprite's texture lets GetTouchLocalPos map the renderer's
        // bounds onto these pixel counts.
        texWidth = sprite.texture.width;
        texHeight = sprite.texture.height;

        maskTexture = new Texture2D(texWidth, texHeight, TextureFormat.RGBA32, false);
        maskTexture.wrapMode = TextureWrapMode.Clamp;

        Color[] clearPixels = new Color[texWidth * texHeight];
        for (int i = 0; i < clearPixels.Length; i++)
        {
            clearPixels[i] = Color.clear;
        }
        maskTexture.SetPixels(clearPixels);
        maskTexture.Apply();

        // The mask sprite covers the whole texture with a centered pivot.
        Sprite maskSprite = Sprite.Create(maskTexture, new Rect(0, 0, texWidth, texHeight), new Vector2(0.5f, 0.5f));
        mask.sprite = maskSprite;
        
        mask.enabled = true;
    }

    void OnMouseDown()
    {
        if (drawOnlyWhenPressed) isDrawing = true;
        ProcessDraw(GetTouchLocalPos());
    }

    void OnMouseDrag()
    {
        if (drawOnlyWhenPressed && !isDrawing) return;
        ProcessDraw(GetTouchLocalPos());
    }

    void OnMouseUp()
    {
        isDrawing = false;
    }

    void OnMouseOver()
    {
        if (!drawOnlyWhenPressed)
            ProcessDraw(GetTouchLocalPos());
    }

    private Vector2 GetTouchLocalPos()
    {
        // Maps the cursor to world space, then to a fraction of the renderer's world bounds, then
        // to texture pixels. Example: the bounds' center on a 512x512 texture gives 0.5 on both
        // axes and pixel (256, 256). Points outside the bounds give negative or oversized pixels,
        // which ProcessDraw clips pixel by pixel.
        Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        worldPos.z = 0f;

        Bounds bounds = drawingRenderer.bounds;
        
        float normX = (worldPos.x - bounds.min.x) / bounds.size.x;
        float normY = (worldPos.y - bounds.min.y) / bounds.size.y;

        int pixelX = Mathf.FloorToInt(normX * texWidth);
        int pixelY = Mathf.FloorToInt(normY * texHeight);

        return new Vector2(pixelX, pixelY);
    }

    private void ProcessDraw(Vector2 pixelPos)
    {
        int px = Mathf.FloorToInt(pixelPos.x);
        int py = Mathf.FloorToInt(pixelPos.y);
        int radius = brushSize;

        // Walks a square of side 2*brushSize+1 around the point and keeps only pixels inside the
        // texture.
        for (int x = -radius; x <= radius; x++)
        {
            for (int y = -radius; y <= radius; y++)
            {
                int drawX = px + x;
                int drawY = py + y;

                if (drawX >= 0 && drawX < texWidth && drawY >= 0 && drawY < texHeight)
                {
                    float dist = Mathf.Sqrt(x * x + y * y);
                    // Alpha is 1 at the center and 0 at distance radius or more, then raised to
                    // the power brushHardness*10. Example: hardness 0.8 gives exponent 8, so a
                    // pixel halfway out gets 0.5^8, about 0.004.
                    float alpha = 1f - Mathf.Clamp01(dist / radius);
                    alpha = Mathf.Pow(alpha, brushHardness * 10f);

                    Color currentPixel = maskTexture.GetPixel(drawX, drawY);
                    // Taking the maximum means later strokes never lower coverage already painted.
                    float newAlpha = Mathf.Max(currentPixel.a, alpha);
                    maskTexture.SetPixel(drawX, drawY, new Color(0f, 0f, 0f, newAlpha));
                }
            }
        }

        // A single Apply per event uploads all pixels changed by this dab at once.
        maskTexture.Apply();
    }
}
