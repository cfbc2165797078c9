/*
 * Sizes a centered UI RectTransform so its sprite covers the parent rect without distortion, then
 * enlarges it by bufferScale. Start pins anchors and pivot to the center and fits once. Update
 * refits whenever the screen's pixel size differs from the size recorded at the last successful
 * fit.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class AutoFitBackground : MonoBehaviour
{
    [Tooltip("Extra scale buffer for Parallax movement. 1.05 = 5% bigger than screen.")]
    public float bufferScale = 1.05f;

    private RectTransform _rectTransform;
    private Image _image;
    private Vector2 _lastScreenSize;

    void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
        _image = GetComponent<Image>();

        // Collapsing both anchors to the center makes sizeDelta the rect's actual width and
        // height.
        _rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        _rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        _rectTransform.pivot = new Vector2(0.5f, 0.5f);

        FitToScreen();
    }

    void Update()
    {
        if (_lastScreenSize.x != Screen.width || _lastScreenSize.y != Screen.height)
        {
            FitToScreen();
        }
    }

    void FitToScreen()
    {
        // Returning before _lastScreenSize is recorded makes Update retry every frame until a
        // sprite is assigned.
        if (_image == null || _image.sprite == null) return;

        _lastScreenSize = new Vector2(Screen.width, Screen.height);

        RectTransform canvasRect = transform.parent.GetComponent<RectTransform>();
        float canvasAspectRatio = canvasRect.rect.width / canvasRect.rect.height;
        float spriteAspectRatio = _image.sprite.rect.width / _image.sprite.rect.height;
        Vector2 newSize = Vector2.zero;

        // If the canvas is 1920x1080 (1.78) and the sprite is 1000x1000 (1.0), the width is
        // matched: 1920x1920, or 2016x2016 after the 1.05 buffer, with the vertical overflow
        // cropped.
        if (canvasAspectRatio > spriteAspectRatio)
        {
            newSize.x = canvasRect.rect.width;
            newSize.y = newSize.x / spriteAspectRatio;
        }
        else
        {
            newSize.y = canvasRect.rect.height;
            newSize.x = newSize.y * spriteAspectRatio;
        }

        // Apply the extra buffer scale
        newSize *= bufferScale;

        _rectTransform.sizeDelta = newSize;
    }
}
