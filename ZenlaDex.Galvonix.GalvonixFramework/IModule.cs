/*
 * Contract for a module that exposes a TP adapter and a PACS adapter, plus methods that return
 * license text and an ICommandProcessor. Each adapter's GetModule returns an IModule in turn.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public interface IModule {
    ITPAdapter TPAdapter {
      get;
    }

    IPacsAdapter PacsAdapter {
      get;
    }

    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    string GetLicenseInfo();

    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    ICommandProcessor GetOverridingCommandProcessor();
  }
}
