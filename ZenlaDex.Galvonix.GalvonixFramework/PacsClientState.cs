/*
 * Declares PacsClientState, an empty class with no members or behaviour.
 */
namespace ZenlaDex.Galvonix.GalvonixFramework {
  public class PacsClientState {
  }
}
