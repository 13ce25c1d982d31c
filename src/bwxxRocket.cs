/*
 * Moves the rocket along a circle of orbitRadius around the planet, steered by held on-screen
 * buttons and the horizontal axis, and keeps it facing outward. Its trigger collider acts as the
 * shield: an enemy that touches it is destroyed for one point, and a pickup enlarges both the
 * collider and the shield sprite for boostTime. bwxxGame turns canMove on and off and clears the
 * button states.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 绕星球飞行的火箭，带着旋转的护盾：护盾挡住来袭的敌人，吃到道具护盾变大一段时间。
/// 左右方向键或屏幕上的左右按钮（按住）控制绕行方向。
/// </summary>
public class bwxxRocket : MonoBehaviour
{
    public static bwxxRocket r;

    public bool canMove;
    public Transform planet;
    public float orbitRadius = 2.5f;
    // 绕行角速度（度/秒）
    public float turnSpeed = 120f;
    public bwxxShipShield shield;

    [Header("道具：护盾变大")]
    public float boostScale = 2f;
    public float boostTime = 5f;

    // 0° is to the right of the planet; the rocket starts on top.
    private float angle = 90f;
    private bool leftPressed;
    private bool rightPressed;
    private CircleCollider2D shieldCollider;
    private float baseRadius;
    private Vector3 baseShieldScale;

    private void Awake()
    {
        r = this;
        // The CircleCollider2D on the rocket itself is the shield's hit area, and BigShield scales
        // its radius.
        shieldCollider = GetComponent<CircleCollider2D>();
    }

    private void Start()
    {
        // The base radius and scale are captured once here, so every boost restores exactly these
        // values.
        baseRadius = shieldCollider.radius;
        baseShieldScale = shield.transform.localScale;
        Place();
    }

    private void Update()
    {
        if (!canMove)
        {
            return;
        }

        // 左：逆时针，右：顺时针
        float dir = (leftPressed ? 1f : 0f) - (rightPressed ? 1f : 0f) - Input.GetAxisRaw("Horizontal");
        // Inputs can add up to 2, for example the left button plus the left arrow. The clamp keeps
        // the speed at turnSpeed, 120 degrees per second by default.
        angle += Mathf.Clamp(dir, -1f, 1f) * turnSpeed * Time.deltaTime;
        Place();
    }

    private void Place()
    {
        float rad = angle * Mathf.Deg2Rad;
        transform.position = planet.position + new Vector3(Mathf.Cos(rad), Mathf.Sin(rad)) * orbitRadius;
        // 机头朝外
        transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
    }

    // 屏幕按钮按下/抬起
    public void SetLeft(bool pressed)
    {
        leftPressed = pressed;
    }

    public void SetRight(bool pressed)
    {
        rightPressed = pressed;
    }

    // 松开所有按钮
    public void ResetButtonStates()
    {
        leftPressed = false;
        rightPressed = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (bwxxGame.g == null || !bwxxGame.g.gameActive)
        {
            return;
        }

        if (other.CompareTag("Enemy"))
        {
            // 护盾挡住敌人
            Destroy(other.gameObject);
            shield.ShieldHit();
            bwxxGame.g.AddScore(1);
            bwxxAudioManager.am.Play(bwxxAudioManager.am.hitClip);
            bwxxGame.g.cameraController.Shake(0.15f, 0.1f);
        }
        else if (other.CompareTag("Pickup"))
        {
            Destroy(other.gameObject);
            bwxxAudioManager.am.Play(bwxxAudioManager.am.pickupClip);
            // A second pickup restarts the time.
            StopAllCoroutines();
            StartCoroutine(BigShield());
        }
    }

    private IEnumerator BigShield()
    {
        // With boostScale 2, a base radius of 0.5 becomes 1 until boostTime seconds have passed.
        shieldCollider.radius = baseRadius * boostScale;
        shield.transform.localScale = baseShieldScale * boostScale;
        yield return new WaitForSeconds(boostTime);
        shieldCollider.radius = baseRadius;
        shield.transform.localScale = baseShieldScale;
    }
}
