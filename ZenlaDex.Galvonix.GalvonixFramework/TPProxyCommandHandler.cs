/*
 * Stores the TP request and response queues passed to its constructor, with no null checks.
 * CommandProcessor takes the same two queue types, so both classes can be built over shared queue
 * instances.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public class TPProxyCommandHandler {
    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    private TPRequestQueue m_TPRequestQueue;
    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    private TPResponseQueue m_TPResponseQueue;
    
    public TPProxyCommandHandler(TPRequestQueue requestQueue, TPResponseQueue responseQueue) {
      m_TPRequestQueue = requestQueue;
      m_TPResponseQueue = responseQueue;
    }
  }
}
