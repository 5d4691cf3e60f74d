using UnityEngine;

/// <summary>
/// A MonoBehaviour of which one instance lives at a time and survives scene loads. A second
/// instance marks itself as duplicated and destroys itself.
/// </summary>
public class PersistentSingleton<T> : MonoBehaviour where T : PersistentSingleton<T>
{
    public static T Instance { get; private set; }

    protected bool DuplicatedSingleton { get; private set; }

    protected virtual void Awake()
    {
        if (Instance != null && Instance != this)
        {
            DuplicatedSingleton = true;
            Destroy(gameObject);
            return;
        }
        Instance = (T)this;
        DontDestroyOnLoad(gameObject);
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
