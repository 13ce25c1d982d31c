/*
 * Resizes the attached RectTransform to the screen's aspect ratio at a fixed height of 900 units.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    //该脚本用于调整Canvas的长宽比，兼容更多的移动端（不适应iPad的长宽比）
    public class qmptCanvasSizeFix : MonoBehaviour
    {
        private void Awake()
        {
            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
            float ratio = (float)Screen.width / Screen.height;
            // At 1920x1080 the ratio is about 1.778, which gives a size of about 1600x900.
            rectTransform.sizeDelta = new Vector2(ratio * 900, 900);
        }

        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
