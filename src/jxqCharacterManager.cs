/*
 * Keeps a single manager alive across scene loads and exposes the selected character index, which
 * every access reads from or saves to PlayerPrefs and which defaults to 0.
 */
using UnityEngine;
using SgLib;

public class jxqCharacterManager : MonoBehaviour
{
    public static jxqCharacterManager Instance;
    
    public static readonly string CURRENT_CHARACTER_KEY = "SGLIB_CURRENT_CHARACTER";
    public int CurrentCharacterIndex {
      get { return PlayerPrefs.GetInt(CURRENT_CHARACTER_KEY, 0); }
      set { PlayerPrefs.SetInt(CURRENT_CHARACTER_KEY, value); PlayerPrefs.Save(); }
    }
    
    public GameObject[] characters;
    
    private void Awake() {
      if(Instance) {
        // DestroyImmediate removes a duplicate at once, so only the first manager survives later
        // loads.
        DestroyImmediate(this.gameObject);
        return;
      }
      Instance = this;
      DontDestroyOnLoad(this.gameObject);
    }
}
