/*
 * Generic MonoBehaviour singleton. The first instance to wake registers itself, survives scene
 * loads and runs OnInit once. Later copies destroy their GameObject.
 */
using UnityEngine;

public class teltavanSingleton<T> : MonoBehaviour where T : teltavanSingleton<T>
{
    public static T Instance { get; private set; }

    protected virtual void Awake()
    {
        if (Instance == null)
        {
            Instance = (T)this;
            DontDestroyOnLoad(gameObject);
            OnInit();
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
    protected virtual void OnInit() { }
}
