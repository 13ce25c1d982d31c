using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// FtfUIManager - 界面管理器：显示本关要找的目标国旗。
/// FtfFlagGenerator sets the target when it builds a grid.
/// </summary>
public class FtfUIManager : MonoBehaviour
{
    [Header("目标国旗")]
    public Image targetFlagImage;

    /// <summary>
    /// 设置目标国旗图片
    /// </summary>
    public void SetTargetFlagImage(Sprite sprite)
    {
        if (targetFlagImage != null)
        {
            targetFlagImage.sprite = sprite;
        }
    }
}
