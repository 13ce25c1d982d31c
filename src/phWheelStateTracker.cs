/*
 * Reports to the UI manager whether the wheel is touching a "Rideable" trigger: entering passes
 * false and leaving passes true.
 */
using UnityEngine;

public class phWheelStateTracker : MonoBehaviour {
    [SerializeField] private phWheel wheelType;

    void OnTriggerEnter2D(Collider2D collision) {
        if (collision.CompareTag("Rideable") && phUIManager.instance != null) {
            phUIManager.instance.SetWheelState(wheelType, false);
        }
    }

    void OnTriggerExit2D(Collider2D collision) {
        if (collision.CompareTag("Rideable") && phUIManager.instance != null) {
            phUIManager.instance.SetWheelState(wheelType, true);
        }
    }
}
