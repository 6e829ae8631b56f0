/*
 * Keeps the newest 50 log lines and rewrites the Text with all of them, oldest first, on every
 * Push.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class BattleLogManager : MonoBehaviour
{
    private static int MAXNUM = 50;

    public Text log;

    /// <summary>
    /// Static, so every instance shares one log and Reset clears it for all.
    /// </summary>
    static Queue<string> logQueue = new Queue<string>(MAXNUM);

    public void Push(string msg)
    {
        if (logQueue.Count >= MAXNUM) { logQueue.Dequeue(); }
        logQueue.Enqueue(msg);

        log.text = string.Empty;
        foreach (string s in logQueue)
        {
            log.text += "\n" + s;
        }

    }

    public void Reset()
    {
        logQueue = new Queue<string>(MAXNUM);
    }
}
