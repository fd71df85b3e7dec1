/*
 * Registers the "py" extension with Assets so that Python script files load through
 * LoadPythonResource. That loader reuses the handle from an earlier load, or creates a new
 * PythonResource when there is none.
 */
namespace Mist
{
  [Dependency(typeof(Assets))]
  public class PythonAssets : EngineComponent
  {
    ComponentHandle<Assets> Assets;

    public override void Initialize()
    {
      base.Initialize();

      Assets.Handle.AddResourceType<PythonResource>("py", "Python Scripts", LoadPythonResource, null, true);
    }

    public override void OnAllComponentsInitialized()
    {
      base.OnAllComponentsInitialized();
    }

    public override void RefreshHandles(RefreshInfo info)
    {
      base.RefreshHandles(info);

      Assets.RefreshSibling(info);
    }

    public IHandle<Resource> LoadPythonResource(ResourceIdentifier identifier, Assets assets, IHandle<Resource> previous)
    {
      IHandle<PythonResource> resourceHandle;
      if (previous == null)
      {
        PythonResource resource = new PythonResource();
        // Casting through object lets the handle be converted to the PythonResource handle type.
        resourceHandle = (IHandle<PythonResource>)(object)resource.Handle;
      }
      else
      {
        resourceHandle = (IHandle<PythonResource>)previous;
      }

      // Opening the file makes a missing or unreadable file throw here, before any handle is
      // returned.
      using (var stream = assets.RawOpen(identifier, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
      {
      }

      return resourceHandle;
    }
  }

  public class PythonResource : Resource
  {

  }
}
