/*
 * Each frame, scales the sprite uniformly so it covers the main camera's orthographic view. The
 * axis to match is chosen from screen versus sprite aspect, and the other axis may overflow.
 */
using UnityEngine;

/// <summary>
/// 填充频幕：将物体的适合，填充整个屏幕（可能会有部分被遮挡）
/// 等比缩入物体，使其覆盖整个屏幕（可能会超出屏幕的宽高）
/// 使用方法：挂载到需要被填充的物件中
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class teltavanFillScreen : MonoBehaviour
{
    private SpriteRenderer _renderer;
    private Camera _camera;

    private void Awake()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _camera = Camera.main;
    }

    private void Start()
    {
    }

    private void Update()
    {
        UpdateFillScreen();
    }


    private void UpdateFillScreen()
    {
        float width = _camera.orthographicSize * 2.0f;
        float height = width * Screen.width / Screen.height;

        float rate = (float)Screen.width / Screen.height;
        float rate2 = _renderer.sprite.bounds.extents.x / (float)_renderer.sprite.bounds.extents.y;

        // Example: orthographic size 5 on a 1920x1080 screen, sprite extents 4x2; rate 1.78 is
        // below 2, so the scale is 10/4 = 2.5, giving 20x10 against a 17.78x10 view.
        if (rate >= rate2)
        {
            //根据宽度调整背景
            transform.localScale = Vector3.one * height / (2.0f * _renderer.sprite.bounds.extents.x);
        }
        else
        {
            //根据高度调整背景
            transform.localScale = Vector3.one * width / (2.0f * _renderer.sprite.bounds.extents.y);
        }
    }
}
