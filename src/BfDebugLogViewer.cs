/*
 * Hides the viewer root during Awake, falling back to this component's own game object when no
 * root is assigned.
 */
using UnityEngine;

public sealed class BfDebugLogViewer : MonoBehaviour
{
    [SerializeField]
    private GameObject viewerRoot;

    private void Awake()
    {
        if (viewerRoot == null)
        {
            viewerRoot = gameObject;
        }

        if (viewerRoot != null)
        {
            viewerRoot.SetActive(false);
        }
    }
}
