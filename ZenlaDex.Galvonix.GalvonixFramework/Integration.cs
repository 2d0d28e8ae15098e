/*
 * Describes one integration by config file, type, name and version, and decides loadability from
 * the type string alone. Only "GII" and "GII+GALVONIX" load, while null or any other value does
 * not. Unload clears just the config file and name, so Version, IntegrationType and the Load
 * result are unchanged afterwards.
 */
using System;
using System.IO;

namespace ZenlaDex.Galvonix.GalvonixFramework {
  /// <summary>
  /// Loads only image-integration types; a GALVONIX-only integration is refused.
  /// </summary>
  public class Integration : IIntegration {
    private string m_IntegrationType;
    private string m_Name;
    private string m_Version;
    private FileInfo m_ConfigFileInfo;

    public Integration(FileInfo configFileInfo, string integrationType, string name, string version) {
      m_IntegrationType = integrationType;
      m_Name = name;
      m_Version = version;
      m_ConfigFileInfo = configFileInfo;
    }

    /// <summary>
    /// Exact, case-sensitive match: "gii" or "GII + GALVONIX" returns false.
    /// </summary>
    public bool Load() {
      if (m_IntegrationType == Constants.TypeGii || m_IntegrationType == Constants.TypeGiiGalvonix) {
        return true;
      }

      return false;
    }

    public void Unload() {
      m_ConfigFileInfo = null;
      m_Name = null;
    }
    
    public FileInfo ConfigFileInfo {
      get { return m_ConfigFileInfo; }
    }
    
    /// <summary>
    /// This property is not part of IIntegration, so only callers that hold an Integration
    /// reference can read it.
    /// </summary>
    public string IntegrationType {
      get { return m_IntegrationType; }
    }
    
    public string Name {
      get { return m_Name; }
    }
    
    public string Version {
      get { return m_Version; }
    }
  }
}
