/*
 * Implements IPacsAdapter and is held by PacsProxyCommandHandler. Both GetAdapterType and
 * GetModule throw NotImplementedException whenever they are called.
 */
using System;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public class ImpaxCSAdapter : IPacsAdapter {
    public ImpaxCSAdapter() {
    }

    public string GetAdapterType() {
      throw new NotImplementedException("The method or operation is not implemented.");
    }

    public IModule GetModule() {
      throw new NotImplementedException("The method or operation is not implemented.");
    }
  }
}
