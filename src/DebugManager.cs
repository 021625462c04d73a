/*
 * Shows the newest engine log messages in a window that can be toggled on and off. Awake
 * subscribes the kept instance (not a destroyed duplicate) to Application.logMessageReceived, and LoggedCb keeps a list of the last 20 messages,
 * newest first. The window is created under the scene's Canvas only when it is opened, and it is
 * redrawn on each new log only while it exists.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DebugManager : MonoBehaviour
{
    public static DebugManager instance;

    [SerializeField]
    GameObject windowObj;

    Text debugWindow;

    List<string> logs = new List<string>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }

        Application.logMessageReceived += LoggedCb;
    }
    
    /// <summary>
    /// Creates the window from the prefab on first use and finds its "Text" child, then joins all
    /// kept logs, one per line.
    /// </summary>
    void UpdateWindow()
    {
        if (debugWindow == null)
        {
            debugWindow = Instantiate(windowObj, GameObject.Find("Canvas").transform, false).transform.Find("Text").GetComponent<Text>();
        }
        debugWindow.text = string.Join("\n", logs);
    }

    /// <summary>
    /// Toggles the window. When the panel is destroyed, the stored Text compares equal to null, so
    /// the next call creates the panel again.
    /// </summary>
    public void DebugCall()
    {
        if (debugWindow == null)
        {
            UpdateWindow();
        }
        else
        {
            Destroy(debugWindow.transform.parent.gameObject);
        }
    }

    /// <summary>
    /// Example: with 20 logs kept, a new one goes to index 0 and the oldest, now at index 20, is
    /// removed.
    /// </summary>
    public void LoggedCb (string logstr, string stacktrace, LogType type)
    {
        logs.Insert(0, logstr);
        if (logs.Count > 20)
        {
            logs.RemoveAt(logs.Count - 1);
        }
        if (debugWindow != null)
        {
            UpdateWindow();
        }
    }
}
