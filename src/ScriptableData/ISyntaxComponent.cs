namespace ScriptableData
{
    /// <summary>
    /// One parsed piece of script: a value, an id or a call.
    /// </summary>
    public interface ISyntaxComponent
    {
        bool IsValid();
        string GetId();
        int GetIdType();
        int GetLine();
        string ToScriptString();
    }
}
