/*
 * Stores the ImpaxCSAdapter and PacsSocketAdapter passed to its constructor, with no null checks.
 * CommandProcessor in turn receives one of these handlers in its own constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  public class PacsProxyCommandHandler {
    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    private ImpaxCSAdapter m_ImpaxCSAdapter;
    [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
    private PacsSocketAdapter m_PacsSocketAdapter;

    public PacsProxyCommandHandler(ImpaxCSAdapter impaxCSAdapter, PacsSocketAdapter pacsSocketAdapter) {
      m_ImpaxCSAdapter = impaxCSAdapter;
      m_PacsSocketAdapter = pacsSocketAdapter;
    }
  }
}
