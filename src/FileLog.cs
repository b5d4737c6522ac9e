/*
 * Mirrors Unity log messages into a UTF-8 text file under persistentDataPath. Init hooks Unity's
 * log callback and the app-stop event. The first message opens the file, and OnAppStop flushes,
 * closes and unhooks it. Writes are buffered and flushed at most once every three seconds of game
 * time.
 */
using System.IO;
using System.Text;
using UnityEngine;

public class FileLog
{
    static StreamWriter logFile;
    static float lastWriteFileTime;
    [InitOnLoad]
    public static void Init()
    {
        Application.logMessageReceived += AddLog;
        MainLogic.OnAppStopped += OnAppStop;
    }

    static void OnAppStop()
    {
        if (logFile != null)
        {
            logFile.Flush();
            logFile.Close();
        }
        logFile = null;
        Application.logMessageReceived -= AddLog;
    }

    static void AddLog(string str, string stack, LogType type)
    {
        PrepareLogFile();
        bool isError = (type == LogType.Exception || type == LogType.Error || type == LogType.Assert);
        // Errors, exceptions and asserts are always written, plain Log messages only when logAll
        // is set, and warnings never (&& binds tighter than ||).
        if (isError || logAll && type == LogType.Log)
        {
            //前几行log必须保持是整行精确，外部解析用到
            logFile.WriteLine(str);
            logFile.WriteLine(stack);
            // Lines written within three seconds of the last flush stay buffered until a later
            // message, Flush or app stop.
            if (Time.time - lastWriteFileTime > 3f)
            {
                logFile.Flush();
                lastWriteFileTime = Time.time;
            }
        }
    }

    static void PrepareLogFile()
    {
        if (logFile == null)
        {
            try
            {
                string path = Application.persistentDataPath + "/errorLog.txt";
                // An earlier session's log is deleted so the file holds only this run; if opening
                // fails, a fallback file name with a random number is used instead.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                logFile = new StreamWriter(path, true, Encoding.UTF8);
            }
            catch (System.Exception)
            {
                logFile = new StreamWriter(Application.persistentDataPath + "/errorLog" + RandomUtils.RandomNumber(0, 1000) + ".txt", true, Encoding.UTF8);
            }
        }
    }

    public static void Flush()
    {
        // At least one message must have been logged first, because the writer is created only on
        // demand.
        logFile.Flush();
        lastWriteFileTime = Time.time;
    }

    public static bool logAll = false;
}
