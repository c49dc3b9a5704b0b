/*
 * Mirrors log messages to the Unity console and to an on-screen text box. The static Log methods
 * forward to the instance set in OnEnable, which keeps the latest 20 messages. Update rebuilds the
 * text every frame while a message has arrived within the last 60 seconds, and hides the text and
 * background otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//overhead HUD log
public class HUDLog : MonoBehaviour
{
    static HUDLog instance;

    public TMP_Text text;
    public RawImage bg;

    List<(LogType, DateTime, string)> messages = new List<(LogType, DateTime, string)>();
    float lastLog = -1000;



    private void OnEnable()
    {
        instance = this;
    }
    private void OnDisable()
    {
        messages.Clear();
    }

    private void Update()
    {
        const float showDur = 60;
        bool shouldShow = Time.time - lastLog < showDur;
        text.enabled = shouldShow;
        bg.enabled = shouldShow;
        if (shouldShow)
        {
            text.text = "";
            foreach ((LogType logType, DateTime logTime, string message) in messages)
            {
                // hh is a 12-hour clock with no AM/PM marker.
                text.text += $"[{logType}][{logTime:hh:mm:ss.ffff}]: {message}\n";
            }
        }
    }


    public void Add(object msg, LogType type)
    {
        lastLog = Time.time;
        instance.messages.Add((type, DateTime.Now, GetString(msg)));
        // Drops the oldest entries first, capping the list at 20.
        while (messages.Count > 20)
        {
            messages.RemoveAt(0);
        }
    }
    public static void Log(object msg)
    {
        Debug.Log(msg);
        instance?.Add(msg, LogType.Log);
    }
    public static void LogWarning(object msg)
    {
        Debug.LogWarning(msg);
        instance?.Add(msg, LogType.Warning);
    }
    public static void LogError(object msg)
    {
        Debug.LogError(msg);
        instance?.Add(msg, LogType.Error);
    }

    private static string GetString(object message)
    {
        if (message == null)
            return "Null";
        // Formattable values such as floats use the invariant culture, so decimals print with a
        // dot.
        if (message is IFormattable f)
            return f.ToString(null, CultureInfo.InvariantCulture);
        return message.ToString();
    }
}
