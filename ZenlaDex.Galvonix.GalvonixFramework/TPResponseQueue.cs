/*
 * Also queues TPRequest items rather than a response type, with all behaviour inherited from
 * Queue<T>.
 */
using System.Collections.Generic;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public class TPResponseQueue : Queue<TPRequest> {
  }
}
