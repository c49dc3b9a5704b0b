/*
 * Publishes itself as the shared instance, keeps its object alive across scene loads and makes
 * sure the persistent data folder exists.
 */
using System.IO;
using UnityEngine;

public class PersistenceManager : MonoBehaviour
{
    public static PersistenceManager instance;

    void OnEnable()
    {
        instance = this;
        Debug.Log($"SaveFolder={Path}");
        DontDestroyOnLoad(gameObject);
        Directory.CreateDirectory(Path);
    }

    public static string Path
    {
        get
        {
            return Application.persistentDataPath;
        }
    }
}
