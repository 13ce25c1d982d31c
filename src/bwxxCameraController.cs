/*
 * Shakes the camera by jittering it around the position captured in Start, and puts it back
 * exactly there when the shake ends.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 镜头：受击时抖动，抖完回到原位。
/// </summary>
public class bwxxCameraController : MonoBehaviour
{
    private Vector3 basePosition;

    private void Start()
    {
        basePosition = transform.position;
    }

    public void Shake(float duration, float magnitude)
    {
        // A new shake replaces one still running.
        StopAllCoroutines();
        StartCoroutine(DoShake(duration, magnitude));
    }

    private IEnumerator DoShake(float duration, float magnitude)
    {
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            // The offset is drawn again every frame inside a circle of radius magnitude in the XY
            // plane, so z keeps basePosition's value.
            transform.position = basePosition + (Vector3)(Random.insideUnitCircle * magnitude);
            yield return null;
        }
        transform.position = basePosition;
    }
}
