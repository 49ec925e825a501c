// Stand-in for the plug-in contract of the host program iAG, which loads this plug-in and cannot be had here.
// It holds only the members that the plug-in uses; the host itself is not rebuilt.
namespace com.bridenia.iAG.PluginHost
{
    public enum Loglevel
    {
        Verbose,
        Info,
        Warn,
        Error
    }

    public interface IiAGPluginHost
    {
        bool IsLoggingEnable { get; }
        void Logging(Loglevel level, string message);
    }
}

namespace com.bridenia.iAG.IO
{
    using com.bridenia.iAG.PluginHost;

    public interface IExposureControlPlugin
    {
        string Name { get; }
        string FullName { get; }
        string SettingInfo { get; }
        int InterfaceVersion { get; }
        bool CanUse { get; }
        string Explanation { get; }
        void Initialize(IiAGPluginHost _host);
        void Activate();
        void Inactivate();
        void StartExposuring();
        void StopExposuring();
        void ShowConfig();
        void Dispose();
    }
}
