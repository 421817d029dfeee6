/*
 * Gives each Manager subclass one lazily created instance. GetManager returns the cached component
 * for a type, or creates a GameObject carrying it, calls Init, caches it and keeps it across scene
 * loads. A destroyed manager removes its own entry, and a cached reference that Unity reports as
 * null is dropped and recreated.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class Manager : MonoBehaviour
{
	private static Dictionary<Type, Manager> _managers = new Dictionary<Type, Manager>();
	
	protected Manager()
	{
	}

    public static T GetManager<T>() where T : Manager
	{
		Type type = typeof(T);
		if (_managers.ContainsKey(type))
		{
			Manager manager = _managers[type];
			if (manager == null)
			{
				_managers.Remove(type);
			}
			else
			{
				return (T)manager;
			}
		}
		return CreateManager<T>();
	}
	
	private static T CreateManager<T>() where T : Manager
	{
		Type type = typeof(T);
		GameObject managerObj = new GameObject(type.ToString());
		T mgr = managerObj.AddComponent<T>();
		mgr.Init();
		_managers.Add(type, mgr);
		DontDestroyOnLoad(managerObj);
		return mgr;
	}
	
	void RemoveManager(Type type)
	{
		if (_managers.ContainsKey(type))
		{
			_managers.Remove(type);
		}
	}
	
	public virtual void Init() { }
	
	public virtual void OnDestroy()
	{
		RemoveManager(this.GetType());
	}
}
