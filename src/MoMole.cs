using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 地鼠 - 从洞口探出，停留一段时间后缩回；被点中时通知游戏管理器计分
/// </summary>
public class MoMole : MonoBehaviour
{
    [SerializeField]
    private float stayTime = 1.5f;        // 探出后停留的时间
    [SerializeField]
    private float hideDelay = 0.2f;       // 被击中后消失的延迟

    public bool IsSpecial { get; set; }   // 是否为特殊地鼠（200分）
    public Action OnDisappear;            // 地鼠消失时的回调

    private bool isGone = false;          // 已被击中或已缩回

    private void Start()
    {
        StartCoroutine(StayRoutine());
    }

    /// <summary>
    /// 停留时间到后缩回洞中
    /// </summary>
    private IEnumerator StayRoutine()
    {
        yield return new WaitForSeconds(stayTime);
        Disappear(0f);
    }

    /// <summary>
    /// 点击地鼠：击中计分
    /// </summary>
    private void OnMouseDown()
    {
        if (isGone || MoGameManager.Instance == null || MoGameManager.Instance.CurrentState != MoGameManager.GameState.Playing) return;
        // The manager scores the hit in its next Update, so the mole stays until then (hideDelay).
        MoGameManager.Instance.OnMoleHit(this, transform.position);
        Disappear(hideDelay);
    }

    private void Disappear(float delay)
    {
        if (isGone) return;
        isGone = true;
        OnDisappear?.Invoke();
        Destroy(gameObject, delay);
    }
}
