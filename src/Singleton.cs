/*
 * A generic Unity singleton base that keeps one static instance per concrete type T. Instance
 * lazily looks the component up in the scene. GetOrCreateInstance also builds a new GameObject
 * when none is found. OnDestroy clears the reference only when the destroyed object is the
 * registered one. PunCallbackSingleton repeats the same logic on MonoBehaviourPunCallbacks, so its
 * subclasses also receive Photon callbacks.
 */
using UnityEngine;
using Photon.Pun;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Being a static field of a generic class, there is a separate slot for each closed type, so
    /// Singleton&lt;A&gt; and Singleton&lt;B&gt; never share an instance.
    /// </summary>
    protected static T instance;

    private static T FindInstance()
    {
        return FindObjectOfType(typeof(T)) as T;
    }

    public static T Instance
    {
        get
        { 
            // Only searches the scene while nothing is cached, and still returns null when no T
            // exists.
            if (instance == null)
                instance = FindInstance();
            return instance;
        }
    }

    public static void SetInstance(T inst)
    {
        instance = inst;
    }
    
    /// <summary>
    /// An instance method that clears the shared static slot, whichever object it is called on.
    /// </summary>
    public void ClearInstance()
    {
        instance = null;
    }

    public static T GetOrCreateInstance()
    {
        if (instance == null)
        {
            instance = FindInstance();

            if (instance == null)
            {
                var singleton = new GameObject();
                instance = singleton.AddComponent<T>();
                // Names the new GameObject after the component's runtime type so it is
                // recognisable in the hierarchy.
                instance.transform.name = instance.GetType().ToString();
            }
        }

        return instance;
    }

    private void OnDestroy()
    {
        // Prevents a destroyed duplicate from clearing the reference to the live instance.
        if(instance == this)
            instance = null;
    }
}

public class PunCallbackSingleton<T> : MonoBehaviourPunCallbacks where T : MonoBehaviour
{
    protected static T instance;

    private static T FindInstance()
    {
        return FindObjectOfType(typeof(T)) as T;
    }

    public static T Instance
    {
        get
        { 
            if (instance == null)
                instance = FindInstance();
            return instance;
        }
    }

    public static void SetInstance(T inst)
    {
        instance = inst;
    }
    
    public void ClearInstance()
    {
        instance = null;
    }

    public static T GetOrCreateInstance()
    {
        if (instance == null)
        {
            instance = FindInstance();

            if (instance == null)
            {
                var singleton = new GameObject();
                instance = singleton.AddComponent<T>();
                instance.transform.name = instance.GetType().ToString();
            }
        }

        return instance;
    }

    private void OnDestroy()
    {
        if(instance == this)
            instance = null;
    }
}
