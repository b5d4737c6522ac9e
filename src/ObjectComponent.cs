/*
 * Base class for logic components owned by a LogicObject. Its properties and component lookups
 * forward to the owning object, so they must not be used before logicObject is set. Destroy
 * notifies the IComponentGfx object first, if there is one, then calls OnDestroy; the other
 * lifecycle hooks are empty virtuals for subclasses to override. getComponentType reads a class's
 * component type id from its ComponentTypeAttribute.
 */
using hcore;
using System;
using System.Reflection;
using UnityEngine;

public class ObjectComponent
{
    protected LogicObject _logicObject;
    protected IComponentGfx _gfx;
    public LogicObject logicObject
    {
        set
        {
            _logicObject = value;
        }
        get
        {
            return _logicObject;
        }
    }
    /// <summary>
    /// Throws NullReferenceException when no logic object has been set.
    /// </summary>
    public int logicObjectId
    {
        get
        {
            return _logicObject.logicObjectId;
        }
    }
    public Transformf transform
    {
        get
        {
            return logicObject.transform;
        }
    }
    public GameObject gameObject
    {
        get
        {
            return _logicObject.gameObject;
        }
    }
    public Transform gameObjectTransform
    {
        get
        {
            return logicObject.gameObjectTransform;
        }
    }
    public T GetComponent<T>() where T : ObjectComponent
    {
        return _logicObject.GetComponent<T>();
    }
    public T GetGfxComponent<T>() where T : class, IComponentGfx
    {
        return _logicObject.GetGfxComponent<T>();
    }
    public IComponentGfx GetGfx()
    {
        return _gfx;
    }
    public void Destroy()
    {
        if (_gfx != null)
        {
            _gfx.OnDestroyed();
        }
        OnDestroy();
    }
    public virtual void Awake()
    {
    }
    public virtual void Start()
    {
    }
    public virtual void OnDestroy()
    {
    }
    public virtual void PostStart()
    {
    }
    public virtual void Update()
    {
    }
    /// <summary>
    /// Only an attribute whose exact type is ComponentTypeAttribute counts, not a subclass of it.
    /// Passing false to GetCustomAttributes skips attributes inherited from base classes. With no
    /// match the result is -1.
    /// </summary>
    public static int getComponentType(Type type)
    {
        object[] customAttributes = type.GetCustomAttributes(false);
        for (int i = 0; i < customAttributes.Length; i++)
        {
            object attribute = customAttributes[i];
            if (attribute.GetType() == typeof(ComponentTypeAttribute))
            {
                ComponentTypeAttribute componentTypeAttribute = (ComponentTypeAttribute)attribute;
                if (componentTypeAttribute != null)
                {
                    return componentTypeAttribute.getType();
                }
            }
        }
        return -1;
    }
    public bool ready = true;
}
