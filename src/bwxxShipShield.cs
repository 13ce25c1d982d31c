/*
 * Spins the shield around Z every frame and flashes its sprite through bwxxGame.g when hit.
 */
using UnityEngine;

public class bwxxShipShield : MonoBehaviour
{
    public float rotateSpeed;
    public SpriteRenderer sr;
    
    private void Update()
    {
        transform.eulerAngles += Vector3.forward * rotateSpeed * Time.deltaTime;
    }
    
    public void ShieldHit()
    {
        bwxxGame.g.SpriteFlash(sr);
    }
}
