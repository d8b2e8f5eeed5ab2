using Messaging;

namespace ZalraVex.Interface
{
    /// <summary>The EI server's log (HardwareLibrary.Log).</summary>
    public interface ILog
    {
        void setEI(IEasyIntegrator easyIntegrator);
        void log(string text);
        void log(string text, Verbosity verbosity);
        /// <summary>With withCaller, the line names the method depth frames up the stack.</summary>
        void log(string text, int depth, Verbosity verbosity, bool withCaller);
    }
}
