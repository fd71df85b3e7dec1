/*
 * Loads an assembly from a file path by trying four loading routes in order. It returns the first
 * that succeeds, or null once every one has thrown.
 */
using System;
using System.Reflection;

namespace Mist
{
  public class AssemblyLoader
  {
    public static Assembly Load(string assemblyFile)
    {
      try
      {
        return Assembly.LoadFrom(assemblyFile);
      }
      catch(Exception)
      {
        try
        {
          return Assembly.LoadFile(assemblyFile);
        }
        catch(Exception)
        {
          try
          {
            // Loads by the file's assembly identity rather than its path, so the runtime resolves
            // it by name.
            return Assembly.Load(AssemblyName.GetAssemblyName(assemblyFile));
          }
          catch(Exception)
          {
            try
            {
              var an = AssemblyName.GetAssemblyName(assemblyFile);
              return AppDomain.CurrentDomain.Load(an);
            }
            catch(Exception)
            {
              return null;
            }
          }
        }
      }
    }
  }
}
