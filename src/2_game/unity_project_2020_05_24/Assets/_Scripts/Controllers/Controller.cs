/*
 * Abstract base for controllers, with empty virtual hooks for setup, update, disposal and saving
 * or restoring state; GetState returns null unless overridden.
 */
using System;
using System.Runtime.Serialization.Json;
 
using UnityEngine;

public abstract class Controller
{
	protected Controller()
	{
	}

	internal virtual void Initialize()
	{
	}

	internal virtual void Update()
	{
	}
    
	internal virtual void Dispose()
	{
	}

	internal virtual System.Object GetState()
	{
		return null;
	}

	internal virtual void SetState(System.Object state)
	{
	}
}
