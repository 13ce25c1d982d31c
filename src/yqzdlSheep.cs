/*
 * Holds one clickable piece: its wolf flag and the angle its pattern child is turned to, both set
 * by InitializeSheep.
 */
using UnityEngine;

public class yqzdlSheep : MonoBehaviour
{
    [Header("组件引用")]
    [SerializeField] private SpriteRenderer patternRenderer;

    private bool isWolf = false;
    private int rotationAngle = 0;
    private bool isClicked = false;

    public void InitializeSheep(Sprite patternSprite, int rotation, bool wolf)
    {
        isWolf = wolf;
        rotationAngle = rotation;
        isClicked = false;

        if (patternRenderer != null)
        {
            patternRenderer.sprite = patternSprite;
            patternRenderer.transform.localRotation = Quaternion.Euler(0, 0, rotationAngle);
        }
    }

    /// <summary>
    /// Unity calls this on a collider click; isClicked makes each piece report at most once until
    /// InitializeSheep resets it.
    /// </summary>
    private void OnMouseDown()
    {
        if (isClicked) return;
        isClicked = true;

        if (yqzdlGameManager.Instance != null)
        {
            yqzdlGameManager.Instance.OnSheepClicked(isWolf, gameObject);
        }
    }

    public bool IsWolf() => isWolf;
    public int GetRotationAngle() => rotationAngle;
}
