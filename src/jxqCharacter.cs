/*
 * Holds a character's price and unlock state, stored in PlayerPrefs under the GameObject's
 * upper-cased name. Unlock takes the price from jxqCoinManager and saves the flag, and free
 * characters always count as unlocked.
 */
using SgLib;
using UnityEngine;

public class jxqCharacter : MonoBehaviour
{
    public int characterSequenceNumber;
    public int price;
    public bool isFree = false;
    private string carID;
    
    public bool IsUnlocked {
      get {
        return (isFree || PlayerPrefs.GetInt(carID, 0) == 1);
      }
    }
    
    private void Awake() {
      carID = this.name;
      carID = carID.ToUpper();
    }
    
    public bool Unlock() {
      if(IsUnlocked) return true;
      // Coins equal to the price are enough: with 100 coins, a character priced at 100 unlocks.
      if(jxqCoinManager.Instance != null && jxqCoinManager.Instance.Coins >= price) {
        PlayerPrefs.SetInt(carID, 1); //解锁成功
        PlayerPrefs.Save();
        jxqCoinManager.Instance.RemoveCoins(price);
        return true;
      }
      return false;
    }
}
