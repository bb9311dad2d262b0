/*
 * Holds staging and live instrumentation key constants, one for each key AzureLogger's constructor
 * takes.
 */
namespace Galrerio.Clients.Util.Logger
{
    public static class LogConstant
    {
        public const string StagingInstrumentationKey = "<staging-instrumentation-key>";

        public const string LiveInstrumentationKey = "<live-instrumentation-key>";
    }
}
