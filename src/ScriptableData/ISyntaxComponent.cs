namespace ScriptableData
{
    /// <summary>
    /// One parsed piece of script: a value, an id or a call.
    /// </summary>
    public interface ISyntaxComponent
    {
    }
}
