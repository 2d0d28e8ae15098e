/*
 * Declares PacsSocketAdapter, an empty class that PacsProxyCommandHandler takes in its
 * constructor.
 */
namespace ZenlaDex.Galvonix.GalvonixFramework {
  public class PacsSocketAdapter {
  }
}
