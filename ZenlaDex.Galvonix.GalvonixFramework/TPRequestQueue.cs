/*
 * A first-in, first-out queue of TPRequest items that inherits all its behaviour from Queue<T>.
 */
using System.Collections.Generic;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public class TPRequestQueue : Queue<TPRequest> {
  }
}
