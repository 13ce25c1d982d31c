/*
 * Keeps a sound on/off flag in PlayerPrefs, defaulting to on. It raises SoundStateChanged with the
 * new value only when the stored value actually changes.
 */
using System;
using UnityEngine;

public class teltavanAudioManager : teltavanSingleton<teltavanAudioManager>
{
    public static event Action<bool> SoundStateChanged;

    public static bool IsSoundEnable
    {
        get
        {
            return PlayerPrefs.GetInt("IsSoundEnable", 1) == 1;
        }
        set
        {
            // 相同数值则不做处理
            if (value == IsSoundEnable)
            {
                return;
            }

            PlayerPrefs.SetInt("IsSoundEnable", value ? 1 : 0);
            SoundStateChanged?.Invoke(value);
        }
    }
}
