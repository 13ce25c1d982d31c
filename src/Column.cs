/*
 * Counts the bird passing each column once. The trigger awards a point through GameControl and
 * SoundManager, and the flag resets when the column is re-enabled or moves right for reuse.
 */
using UnityEngine;

public class Column : MonoBehaviour
{
    private bool hasScored = false;
    private float lastX;
    
    void Update()
    {
        // A column moved back to the right has been reused by the pool.
        float x = transform.position.x;
        if (x > lastX)
        {
            hasScored = false;
        }
        lastX = x;
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        if (!hasScored && other.CompareTag("Player"))
        {
            hasScored = true;
            
            if (GameControl.instance != null)
            {
                GameControl.instance.BirdScored();
            }

            if (SoundManager.instance != null)
            {
                SoundManager.instance.PlayPoint();
            }
        }
    }
    
    void OnEnable()
    {
        hasScored = false;
        // Seeding lastX here stops a re-enabled column's new position from reading as a move.
        lastX = transform.position.x;
    }
    
    void OnGameRestart()
    {
        hasScored = false;
    }
}
