/*
 * Holds game settings as an object map with lowercased keys. The map is filled with defaults, then
 * overridden from a key=value file in the persistent folder, whose values parse as #RRGGBB colors,
 * ints, floats or strings. Set records the change time; FixedUpdate writes the file five seconds
 * after the last change, and OnDisable writes it if a change is still pending. The first
 * FixedUpdate pushes the stored volumes into every listed mixer group.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;

public class SettingsManager : MonoBehaviour
{
    public static SettingsManager instance;

    Dictionary<string, object> settings = new Dictionary<string, object>();

    public List<AudioMixerGroup> audioMixerGroups;

    static string SettingsFile
    {
        get
        {
            return PersistenceManager.Path + "/settings.txt";
        }
    }

    /// <summary>
    /// A plain cast fails when the boxed type differs; a file value of 1 is stored as int, and
    /// unboxing it as float throws. In that case it falls back to a conversion, and if that also
    /// fails the error is logged and def is returned.
    /// </summary>
    public static T Get<T>(string key, T def)
    {
        if (instance.settings.TryGetValue(key.ToLower(), out object val))
        {
            try
            {
                return (T)val;
            }
            catch
            {
                try
                {
                    return (T)Unity.VisualScripting.ConversionUtility.ConvertTo(val, typeof(T));
                }
                catch (System.Exception e)
                {
                    Debug.Log($"val={val} val.GetType()={val.GetType()}");
                    Debug.LogError(e);
                }
            }
        }

        return def;
    }

    /// <summary>
    /// No conversion here: the stored object must already be of type T, or the cast throws.
    /// </summary>
    public static T Get<T>(string key)
    {
        if (instance.settings.TryGetValue(key.ToLower(), out object val))
        {
            return (T)val;
        }

        return default;
    }

    public static void Set(string key, object val)
    {
        // Keys are trimmed and lowercased; empty keys and keys not starting with a letter are
        // refused, matching what the loader accepts.
        key = key.Trim().ToLower();

        if (key.Length == 0 || !char.IsLetter(key[0]))
        {
            Debug.LogError("Trying to set a setting with inval key=" + key);
            return;
        }

        instance.settings[key.ToLower()] = val;
        // Stamping the time starts or restarts the five-second save delay.
        instance.lastModification = Time.time;
    }

    bool initialized = false;

    void OnEnable()
    {
        instance = this;
        initialized = false;

        // Defaults go in first, so file entries overwrite them and keys absent from the file keep
        // them.
        settings["volume_master"] = 0.5f;
        settings["volume_soundfx"] = 1f;
        settings["volume_music"] = 1f;
        settings["customization_beard_color"] = new Color(0.06f, 0.03f, 0.01f);
        settings["customization_beard_type"] = 1;
        settings["customization_eye_color"] = new Color(0f, 0f, 0f);
        settings["customization_glasses_color"] = new Color(0f, 0f, 0f);
        settings["customization_glasses_type"] = 1;
        settings["customization_hair_color"] = new Color(0.31f, 0.2f, 0.016f);
        settings["customization_hair_type"] = 1;
        settings["customization_pants_color"] = new Color(0f, 0, 1f);
        settings["customization_pants_type"] = 0;
        settings["customization_shirt_color"] = new Color(1f, 0, 0);
        settings["customization_shirt_type"] = 0;
        settings["customization_skin_color"] = new Color(1, 0.77f, 0.57f, 1f);

        string[] lines = new string[0];
        // A missing or unreadable file leaves lines empty, so only the defaults apply.
        try
        {
            lines = File.ReadAllLines(SettingsFile);
        }
        catch
        {

        }

        foreach (var i in lines)
        {
            // Each line has its own try, so a malformed line, such as one with a bad hex pair, is
            // dropped on its own.
            try
            {
                if (i.Length == 0 || !char.IsLetter(i[0]))
                {
                    continue;
                }

                int idx = i.IndexOf("=");
                if (idx == -1)
                {
                    continue;
                }

                string key = i.Substring(0, idx).Trim().ToLower();
                string valString = i.Substring(idx + 1).Trim();
                object val = valString;

                // Example: #FF8000 gives red 1, green 128/255 (about 0.502) and blue 0, with alpha
                // left at 1.
                if (valString.Length == 7 && valString[0] == '#')
                {
                    // This is a color
                    val = new Color(
                        System.Convert.ToInt32(valString.Substring(1, 2), 16) / 255f,
                        System.Convert.ToInt32(valString.Substring(3, 2), 16) / 255f,
                        System.Convert.ToInt32(valString.Substring(5, 2), 16) / 255f);
                }
                else if (int.TryParse(valString, out int iVal))
                {
                    val = iVal;
                }
                else if (float.TryParse(valString, out float fVal))
                {
                    val = fVal;
                }

                settings[key] = val;
            }
            catch
            {

            }
        }
    }

    void OnDisable()
    {
        // A pending change is written at once instead of waiting for the delay.
        if (lastModification > 0)
        {
            Save();
        }
    }

    /// <summary>
    /// -1 means nothing to save; otherwise this holds the Time.time of the latest Set.
    /// </summary>
    float lastModification = -1f;

    void FixedUpdate()
    {
        if (!initialized)
        {
            initialized = true;
            Debug.Log("Setting initial volumes");
            foreach (var i in audioMixerGroups)
            {
                float vol = Get<float>("volume_master", 0.5f);
                // Maps linear volume to decibels: 0.5 gives 20·log10(0.5), about -6 dB, and 1
                // gives 0 dB. Values below 0.0001 become -80 dB, and values above 1 are clamped to
                // 0 dB.
                float volOut = vol < 0.0001f ? -80f : Mathf.Log10(Mathf.Clamp01(vol)) * 20;
                i.audioMixer.SetFloat("Volume_Master", volOut);

                vol = Get<float>("volume_soundfx", 1f);
                volOut = vol < 0.0001f ? -80f : Mathf.Log10(Mathf.Clamp01(vol)) * 20;
                i.audioMixer.SetFloat("Volume_SoundFX", volOut);

                vol = Get<float>("volume_music", 1f);
                volOut = vol < 0.0001f ? -80f : Mathf.Log10(Mathf.Clamp01(vol)) * 20;
                i.audioMixer.SetFloat("Volume_Music", volOut);
            }
        }

        // Saves once the last change is more than five seconds old; a Set in between pushes the
        // save later.
        if (lastModification > 0 && Time.time - lastModification > 5)
        {
            Save();
        }
    }

    void Save()
    {
        // Cleared before writing, so a write that throws is not retried until the next Set.
        lastModification = -1;

        var lines = new List<string>();
        var keys = new List<string>(settings.Keys);
        keys.Sort();
        foreach (var i in keys)
        {
            var valString = settings[i].ToString();
            if (settings[i] is Color c)
            {
                // Colors are written as #RRGGBB without alpha, the form the loader parses back.
                valString = "#" + Mathf.RoundToInt(c.r * 255f).ToString("X2")
                            + Mathf.RoundToInt(c.g * 255f).ToString("X2")
                            + Mathf.RoundToInt(c.b * 255f).ToString("X2");
            }
            lines.Add(i + "=" + valString);
        }

        File.WriteAllLines(SettingsFile, lines);
        Debug.Log($"Wrote lines.Count={lines.Count} to SettingsFile={SettingsFile}");
    }
}
