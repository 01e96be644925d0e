using System;
using System.Collections.Generic;

/// <summary>
/// A lock held by a set of owners (any objects, compared by identity): locked while any owner holds it.
/// Acquiring twice or releasing a non-owner does nothing. OnLockReleased is raised when the last owner lets go.
/// </summary>
public class ObjectLock
{
	public event Action OnLockReleased;

	private HashSet<object> _owners = new HashSet<object>(ReferenceEqualityComparer.Instance);

	public void Acquire(object owner)
	{
		_owners.Add(owner);
	}

	public void Release(object owner)
	{
		if (_owners.Remove(owner) && _owners.Count == 0 && OnLockReleased != null)
		{
			OnLockReleased();
		}
	}

	public bool IsLocked()
	{
		return _owners.Count > 0;
	}

	/// <summary>Drops every owner (a board reset), without raising OnLockReleased.</summary>
	public void Clear()
	{
		_owners.Clear();
	}
}
