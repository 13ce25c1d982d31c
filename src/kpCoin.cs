/*
 * Turns the object's 2D collider into a trigger and tags the object "jinbi" when it starts.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class kpCoin : MonoBehaviour
{
    void Start()
    {
        // 启用触发器模式
        Collider2D coll = GetComponent<Collider2D>();
        if (coll != null) coll.isTrigger = true;
        
        // 设置金币标签
        gameObject.tag = "jinbi";
    }
}
