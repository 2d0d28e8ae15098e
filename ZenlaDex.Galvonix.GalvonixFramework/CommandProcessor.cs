/*
 * Stores the TP request queue, TP response queue and PACS proxy command handler passed to its
 * constructor, with no null checks. Defining CODE_ANALYSIS keeps the SuppressMessage attributes in
 * the compiled assembly, because those attributes are conditional on that symbol.
 */
#define CODE_ANALYSIS

using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public class CommandProcessor : ICommandProcessor {
    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    private TPRequestQueue m_TPRequestQueue;
    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    private TPResponseQueue m_TPResponseQueue;
    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    private PacsProxyCommandHandler m_PacsProxyCommandHandler;

    public CommandProcessor(
      TPRequestQueue requestQueue,
      TPResponseQueue responseQueue,
      PacsProxyCommandHandler pacsProxyCommandHandler) {
      m_TPRequestQueue = requestQueue;
      m_TPResponseQueue = responseQueue;
      m_PacsProxyCommandHandler = pacsProxyCommandHandler;
    }
  }
}
