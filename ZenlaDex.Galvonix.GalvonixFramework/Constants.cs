/*
 * Holds the three integration type strings that Integration.Load compares against. The private
 * constructor prevents any instances.
 */
namespace ZenlaDex.Galvonix.GalvonixFramework {
  public sealed class Constants {
    public const string TypeGii = "GII";
    public const string TypeGalvonix = "GALVONIX";
    public const string TypeGiiGalvonix = "GII+GALVONIX";

    private Constants() {
    }
  }
}
