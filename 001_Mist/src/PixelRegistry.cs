/*
 * Finds the static per-type pixel update functions by reflection and runs them in a fixed order.
 * Each PixelComponent subclass that declares a static PixelUpdate and a PixelUpdateOrder field is
 * wrapped as a PixelUpdater. The list is re-sorted by order, then by type name, each time an
 * assembly is scanned. Assemblies loaded later are scanned through the AssemblyLoad event. One
 * lock guards the list against registration and updating at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
namespace Mist
{
    public class PixelUpdateInfo
    {
        public PixelChunk Chunk;
        public PixelGrid Grid;
        public float FrameTime;
        
    }
    public class PixelUpdater
    {
        public float Order;
        public string TypeName;
        public PixelUpdateFn Update;
        
        
    }

    public class PixelRegistry
    {

        static List<PixelUpdater> Updaters = new List<PixelUpdater>();
        public static void UpdateAllPixels(PixelUpdateInfo info)
        {
            // The lock is held for the whole update pass, so an assembly scan triggered meanwhile
            // waits until the pass ends.
            lock (Updaters)
            {
                foreach(var updater in Updaters)
                {
                    updater.Update.Invoke(info);
                }
            }
        }
        
        public static void RegisterAllPixelTypes()
        {

            
            // Subscribes before scanning the current assemblies, so an assembly loaded after this
            // point is still picked up.
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                HandleAssembly(assembly);
            }
        }

        static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            
            HandleAssembly(args.LoadedAssembly);
        }

        static void HandleAssembly(Assembly assembly)
        {
            lock (Updaters)
            {
                foreach (Type pixelUpdatableType in assembly.GetLoadableTypes())
                {
                    if (pixelUpdatableType.IsA(typeof(PixelComponent)))
                    {
                        // Without FlattenHierarchy, only static members declared on the type
                        // itself are found. A subclass does not inherit its base's registration.
                        BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                        var method = pixelUpdatableType.GetMethod("PixelUpdate", flags);
                        if (method != null)
                        {
                            // Once PixelUpdate is found, the type must also declare a static float
                            // PixelUpdateOrder. A const field, as in PixelEdgeWalker, is matched
                            // too.
                            float updaterOrder = (float)pixelUpdatableType.GetField("PixelUpdateOrder", flags).GetValue(null);

                            // PixelUpdate's signature must match PixelUpdateFn, or CreateDelegate
                            // throws.
                            PixelUpdateFn pixelUpdateFn = (PixelUpdateFn)Delegate.CreateDelegate(typeof(PixelUpdateFn), method);
                            var updater = new PixelUpdater()
                            {
                                Order = updaterOrder,
                                Update = pixelUpdateFn,
                                TypeName = pixelUpdatableType.Name,
                            };
                            
                            Updaters.Add(updater);
                        }
                    }
                }

                // Process in lowest order first
                Updaters.Sort((a, b) =>
                {
                    // Type name breaks ties between equal orders, so the run order is the same on
                    // every start.
                    var orderComp = a.Order.CompareTo(b.Order);
                    if (orderComp != 0)
                        return orderComp;

                    return a.TypeName.CompareTo(b.TypeName);
                });
            }
        }

    }
}
