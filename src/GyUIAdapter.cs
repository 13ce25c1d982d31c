using UnityEngine;

/// <summary>
/// 安卓UI适配组件 - GyGameManager在场景中找不到时自动创建；界面按画布缩放，无需额外处理
/// </summary>
public class GyUIAdapter : MonoBehaviour
{
}
