/*
 * Each Create adds a new component to the host, which waits in scaled time, runs the callback once
 * and then removes itself. Deactivating or destroying the host before then stops the wait, and the
 * callback never runs.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 简单协程：挂到指定物体上延时执行一个回调，执行完后移除自己
/// 用法：teltavanSimpleCoroutine.Create(gameObject).Delay(1f, () => { ... });
/// </summary>
public class teltavanSimpleCoroutine : MonoBehaviour
{
    public static teltavanSimpleCoroutine Create(GameObject host)
    {
        return host.AddComponent<teltavanSimpleCoroutine>();
    }

    public teltavanSimpleCoroutine Delay(float seconds, Action action)
    {
        StartCoroutine(DelayEnumerator(seconds, action));
        return this;
    }

    private IEnumerator DelayEnumerator(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action?.Invoke();
        Destroy(this);
    }
}
