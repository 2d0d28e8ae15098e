namespace ZenlaDex.Galvonix.GalvonixFramework {
  /// <summary>
  /// Processes the commands between the third-party and the PACS side; a module may supply its own.
  /// </summary>
  public interface ICommandProcessor {
  }
}
