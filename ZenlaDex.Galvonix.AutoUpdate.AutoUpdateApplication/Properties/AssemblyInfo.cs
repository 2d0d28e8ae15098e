// log4net reads its configuration from AutoUpdateApplication.exe.config.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
