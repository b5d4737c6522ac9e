/*
 * Defines the abstract base that parsed script syntax components implement, with integer codes for
 * the kind of token an id came from. It also provides a shared null-object component that reports
 * itself as invalid.
 */
using hcore;

namespace ScriptableData
{
    public abstract class AbstractSyntaxCompoent : ISyntaxComponent
    {
        /// <summary>
        /// These are the token kind codes that GetIdType returns; NullSyntax reports ID_TOKEN.
        /// </summary>
        public const int ID_TOKEN = 0;
        public const int NUM_TOKEN = 1;
        public const int STRING_TOKEN = 2;
        public const int BOOL_TOKEN = 3;

        public abstract bool IsValid();
        public abstract string GetId();
        public abstract int GetIdType();
        public abstract int GetLine();
        public abstract string ToScriptString();
    }

    public class NullSyntax : AbstractSyntaxCompoent
    {
        public static NullSyntax Instance
        {
            get { return s_Instance; }
        }

        private static NullSyntax s_Instance = new NullSyntax();

        public override bool IsValid()
        {
            return false;
        }

        public override string GetId()
        {
            return "";
        }

        public override int GetIdType()
        {
            return ID_TOKEN;
        }

        public override int GetLine()
        {
            // -1 marks a component that has no source line.
            return -1;
        }

        public override string ToScriptString()
        {
            // Neither this class nor its base overrides ToString, so this returns the type's full
            // name.
            return ToString();
        }
    }

}
