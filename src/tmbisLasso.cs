/*
 * Animates a UI lasso and its rope. ThrowLasso starts a coroutine that flies the lasso in a
 * straight line from the spawn point toward a target. At 90% of the path it reports a hit to the
 * game manager's static Instance, then pulls the lasso back at returnSpeed. _isThrowing blocks new
 * throws until the return ends or ResetLasso runs, and _hasHit limits the hit report to once per
 * throw. The rope is a RectTransform stretched each frame between the spawn point and the lasso.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class tmbisLasso : MonoBehaviour
{
    [Header("套马杆组件")]
    [SerializeField] private RectTransform lassoRectTransform;
    [SerializeField] private Image lassoImage;
    [SerializeField] private RectTransform ropeRectTransform;
    [SerializeField] private RectTransform spawnPointRectTransform;

    [Header("发射设置")]
    [SerializeField] private float throwSpeed = 1000f;
    [SerializeField] private float maxLength = 2000f;
    [SerializeField] private float returnSpeed = 800f;

    [Header("初始位置")]
    [SerializeField] private Vector2 startAnchoredPosition = new Vector2(0f, -400f);

    private Vector2 _currentTarget;
    private bool _isThrowing;
    private bool _hasHit;
    private Coroutine _throwCoroutine;
    private Canvas _canvas;

    private void Awake()
    {
        if (lassoRectTransform == null)
        {
            lassoRectTransform = GetComponent<RectTransform>();
        }

        // Without a set spawn point, the parent's RectTransform is used, so its anchoredPosition
        // becomes the start and return point.
        if (spawnPointRectTransform == null && transform.parent != null)
        {
            spawnPointRectTransform = transform.parent.GetComponent<RectTransform>();
        }

        _canvas = GetComponentInParent<Canvas>();
        if (_canvas == null)
        {
            // Falls back to any Canvas in the scene when none is above this object.
            _canvas = FindObjectOfType<Canvas>();
        }

        // Places the lasso and collapses the rope at the spawn point before any throw.
        ResetLasso();
    }

    // 发射套马杆
    public void ThrowLasso(Vector2 targetAnchoredPosition, bool isCorrect)
    {
        // A throw requested while one is running is dropped, so a second click cannot redirect the
        // lasso.
        if (_isThrowing)
        {
            return;
        }

        _currentTarget = targetAnchoredPosition;
        _hasHit = false;
        _isThrowing = true;

        if (_throwCoroutine != null)
        {
            StopCoroutine(_throwCoroutine);
        }

        _throwCoroutine = StartCoroutine(ThrowCoroutine(isCorrect));
    }

    // 套马杆动画的协程
    private IEnumerator ThrowCoroutine(bool isCorrect)
    {
        Vector2 spawnPosition = GetSpawnPosition();

        Vector2 direction = (_currentTarget - spawnPosition);
        float distance = direction.magnitude;

        // A target at the spawn point gives a zero direction instead of a division by zero.
        Vector2 normalizedDirection = distance > Mathf.Epsilon ? direction / distance : Vector2.zero;

        // Example: a target 2500 away with maxLength 2000 is pulled in to 2000 along the same
        // direction.
        if (distance > maxLength)
        {
            distance = maxLength;
            _currentTarget = spawnPosition + normalizedDirection * maxLength;
        }

        float angle = Mathf.Atan2(normalizedDirection.y, normalizedDirection.x) * Mathf.Rad2Deg;
        lassoRectTransform.rotation = Quaternion.Euler(0f, 0f, angle);

        float traveled = 0f;
        // At throwSpeed 1000 and a distance of 500, the hit fires once traveled reaches 450, after
        // about 0.45 seconds, so the lasso never covers the last 10%.
        while (traveled < distance && !_hasHit)
        {
            traveled += throwSpeed * Time.deltaTime;

            if (traveled > distance)
            {
                traveled = distance;
            }

            Vector2 newPosition = spawnPosition + normalizedDirection * traveled;
            lassoRectTransform.anchoredPosition = newPosition;
            lassoRectTransform.rotation = Quaternion.Euler(0f, 0f, angle);

            if (ropeRectTransform != null)
            {
                UpdateRope(spawnPosition, newPosition);
            }

            if (traveled >= distance * 0.9f)
            {
                OnHitTarget(isCorrect);
                break;
            }

            yield return null;
        }

        // The pause happens only when the loop ends without a hit; at zero distance the loop never
        // runs and no hit is reported.
        if (!_hasHit)
        {
            yield return new WaitForSeconds(0.2f);
        }

        yield return ReturnCoroutine();
    }

    // 套马杆返回
    private IEnumerator ReturnCoroutine()
    {
        Vector2 spawnPosition = GetSpawnPosition();
        Vector2 currentPos = lassoRectTransform.anchoredPosition;
        // Measured from where the throw stopped; at zero the loop is skipped and the lasso just
        // snaps home, so traveled / distance never divides by zero.
        float distance = Vector2.Distance(currentPos, spawnPosition);
        float traveled = 0f;

        while (traveled < distance)
        {
            traveled += returnSpeed * Time.deltaTime;

            if (traveled > distance)
            {
                traveled = distance;
            }

            Vector2 newPosition = Vector2.Lerp(currentPos, spawnPosition, traveled / distance);
            lassoRectTransform.anchoredPosition = newPosition;

            Vector2 normalized = (spawnPosition - newPosition).normalized;
            float angle = Mathf.Atan2(normalized.y, normalized.x) * Mathf.Rad2Deg;
            lassoRectTransform.rotation = Quaternion.Euler(0f, 0f, angle);

            if (ropeRectTransform != null)
            {
                UpdateRope(spawnPosition, newPosition);
            }

            yield return null;
        }

        lassoRectTransform.anchoredPosition = spawnPosition;
        lassoRectTransform.rotation = Quaternion.identity;

        if (ropeRectTransform != null)
        {
            UpdateRope(spawnPosition, spawnPosition);
        }

        // Cleared only after the return, so the next ThrowLasso can begin.
        _isThrowing = false;
    }

    // 更新绳子
    private void UpdateRope(Vector2 start, Vector2 end)
    {
        if (ropeRectTransform == null)
        {
            return;
        }

        // The rope is centered between the ends, its height is set to their distance, and it is
        // rotated by angle - 90 so its vertical axis runs from start to end. Spawn (0,-400) to
        // (0,100) gives center (0,-150), height 500 and rotation 0.
        Vector2 midPoint = (start + end) / 2f;
        ropeRectTransform.anchoredPosition = midPoint;

        float distance = Vector2.Distance(start, end);
        float angle = Mathf.Atan2(end.y - start.y, end.x - start.x) * Mathf.Rad2Deg;

        ropeRectTransform.sizeDelta = new Vector2(ropeRectTransform.sizeDelta.x, distance);
        ropeRectTransform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
    }

    private Vector2 GetSpawnPosition()
    {
        return spawnPointRectTransform != null ? spawnPointRectTransform.anchoredPosition : startAnchoredPosition;
    }

    // 击中目标
    private void OnHitTarget(bool isCorrect)
    {
        // Stops a second report for the same throw; the flag is cleared by the next ThrowLasso or
        // by ResetLasso.
        if (_hasHit)
        {
            return;
        }

        _hasHit = true;

        if (tmbisGameManager.Instance != null)
        {
            tmbisGameManager.Instance.OnLassoHitHorse(isCorrect);
        }
    }

    public void ResetLasso()
    {
        // Stopping the stored coroutine also ends a return in progress, because the return runs
        // nested inside it.
        if (_throwCoroutine != null)
        {
            StopCoroutine(_throwCoroutine);
            _throwCoroutine = null;
        }

        _isThrowing = false;
        _hasHit = false;

        Vector2 spawnPosition = GetSpawnPosition();
        lassoRectTransform.anchoredPosition = spawnPosition;
        lassoRectTransform.rotation = Quaternion.identity;

        if (ropeRectTransform != null)
        {
            UpdateRope(spawnPosition, spawnPosition);
        }
    }
}
