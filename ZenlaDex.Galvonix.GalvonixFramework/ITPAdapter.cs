/*
 * Contract for a TP-side adapter that returns an adapter type string and an IModule, matching
 * IPacsAdapter member for member.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public interface ITPAdapter {
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    string GetAdapterType();

    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    IModule GetModule();
  }
}
