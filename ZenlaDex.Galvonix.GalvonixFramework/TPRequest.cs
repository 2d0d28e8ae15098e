/*
 * Declares TPRequest, the empty element type held by both TP queues.
 */
namespace ZenlaDex.Galvonix.GalvonixFramework {
  public class TPRequest {
  }
}
