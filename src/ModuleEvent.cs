/*
 * Defines the scene-switching events and ModuleEvent, the base of the events here, which holds an
 * optional sender and a key.
 */
using UnityEngine;

public class E_SwitchSceneStart : ModuleEvent
{
    public int step;

    public E_SwitchSceneStart(int step = 0) : base(null)
    {
        this.step = step;
    }
}

public class E_CheckEnterSceneComplete : ModuleEvent
{
    public bool completed = true;

    public E_CheckEnterSceneComplete() : base(null)
    {

    }
}

public class E_SwitchSceneEnd : ModuleEvent
{
    public E_SwitchSceneEnd() : base(null)
    {

    }
}

public class E_EnterSceneComplete : ModuleEvent
{
    public E_EnterSceneComplete() : base(null)
    {

    }
}

public abstract class ModuleEvent
{
    public ModuleEvent(object __sender = null)
    {
        sender = __sender;
    }

    #region Public

    public string key
    {
        set { _key = value; }

        get
        {
            // Without an explicit value, key becomes the namespace-qualified type name on first
            // read, for example "E_SwitchSceneEnd" for that class in the global namespace, and is
            // then cached.
            if (_key == null)
                _key = this.GetType().ToString();

            return _key;
        }
    }

    public object sender
    {
        get;
        // sender can be changed only from subclasses once the event is constructed.
        protected set;
    }

    #endregion

    #region Private

    protected string _key = null;

    #endregion
}
