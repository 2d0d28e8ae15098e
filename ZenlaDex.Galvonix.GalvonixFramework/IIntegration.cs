/*
 * Contract for a loadable integration that reports load success and exposes its config file, name
 * and version.
 */
using System.IO;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public interface IIntegration {

    bool Load();

    void Unload();
    
    FileInfo ConfigFileInfo {
      get;
    }

    string Name {
      get;
    }

    string Version {
      get;
    }
  }
}
