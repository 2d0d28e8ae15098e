/*
 * Contract for a PACS-side adapter that returns an adapter type string and an IModule, matching
 * ITPAdapter member for member.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public interface IPacsAdapter {
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    string GetAdapterType();

    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    IModule GetModule();
  }
}
