/*
 * Keeps the first popups root object across scene loads and destroys every later copy, so one root
 * persists.
 */
using UnityEngine;

public class PopupsRootSingleton : MonoBehaviour
{
    static PopupsRootSingleton mInstance;

    private void Awake()
    {
        if (mInstance == null)
        {
            mInstance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (mInstance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {

    }

    private void Update()
    {

    }
}
