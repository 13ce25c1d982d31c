/*
 * Stores a sound on/off flag in PlayerPrefs as 1 or 0, reading as on when no value is saved.
 */
using System;
using UnityEngine;

public class dspAudioManager : dspSingleton<dspAudioManager>
{
    public static bool IsSoundEnable
    {
        get { return PlayerPrefs.GetInt("IsSoundEnable", 1) == 1; }
        set
        {
            // Writing the same value stops here, so listeners hear only real changes.
            if (value == IsSoundEnable)
            {
                return;
            }

            PlayerPrefs.SetInt("IsSoundEnable", value ? 1 : 0);
            SoundStateChanged?.Invoke(value);
        }
    }

    public static event Action<bool> SoundStateChanged;
}
