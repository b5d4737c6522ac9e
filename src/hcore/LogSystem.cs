namespace hcore
{
    /// <summary>
    /// A named log channel; T names it. Messages take string.Format arguments and go through the
    /// engine's log, so errors reach Application.logMessageReceived.
    /// </summary>
    public class LogSystem<T>
    {
        static string Format(string format, object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            return "[" + typeof(T).Name + "] " + text;
        }

        public static void Error(string format, params object[] args)
        {
            UnityEngine.Debug.LogError(Format(format, args));
        }

        public static void Warn(string format, params object[] args)
        {
            UnityEngine.Debug.LogWarning(Format(format, args));
        }

        public static void Info(string format, params object[] args)
        {
            UnityEngine.Debug.Log(Format(format, args));
        }

        public static void Debug(string format, params object[] args)
        {
            UnityEngine.Debug.Log(Format(format, args));
        }
    }
}
