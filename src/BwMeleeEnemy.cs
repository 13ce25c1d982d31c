/*
 * Enemy that only bobs up and down through the base class and is worth 10 points.
 */
using UnityEngine;

public class BwMeleeEnemy : BwEnemy
{
    protected override void Start()
    {
        base.Start();
        scoreValue = 10;
    }
    
    protected override void HandleSpecialBehavior()
    {
        // 近战怪没有特殊行为，只有移动
    }
}
