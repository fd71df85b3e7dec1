/*
 * Typed wrapper over a WeakReference without resurrection tracking; Target yields null once the
 * referent is collected or when it is not a T.
 */
using System;

namespace Mist
{
  //Simple wrapper for weak references class that's typed
  public class Weak<T> where T : class
  {
    System.WeakReference Reference;

    public Weak()
    {
      Reference = new WeakReference(null, false);
    }

    public Weak(T target)
    {
      Reference = new WeakReference(target, false);
    }

    public T Target
    {
      get { return Reference.Target as T; }
      set { Reference.Target = value; }
    }

    public bool IsAlive
    {
      get { return Reference.IsAlive; }
    }
  }
}
