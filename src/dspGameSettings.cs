/*
 * Empty settings asset type, creatable from the Game > Game Settings asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameSettings", menuName = "Game/Game Settings")]
public class dspGameSettings : ScriptableObject
{
}
