/*
 * Lazily creates a single process-wide ModuleRegistrar by double-checked locking on syncRoot.
 * Register is static, so it needs no instance.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public sealed class ModuleRegistrar {
    /// <summary>
    /// volatile lets threads that read outside the lock see the fully published instance.
    /// </summary>
    private static volatile ModuleRegistrar instance;
    private static object syncRoot = new object();

    private ModuleRegistrar() { }

    public static ModuleRegistrar Instance {
      get {
        if (instance == null) {
          lock (syncRoot) {
            // Rechecked under the lock so that two threads which both saw null create only one
            // instance.
            if (instance == null) {
              instance = new ModuleRegistrar();
            }
          }
        }
        return instance;
      }
    }


    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "module")]
    public static void Register(string id, IModule module) {
    }
  }
}
