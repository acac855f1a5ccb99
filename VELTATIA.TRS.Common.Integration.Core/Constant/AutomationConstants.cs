/*
 * Holds four public static string names for job option configuration sections: automation,
 * publication, publish and compile.
 */
namespace VELTATIA.TRS.Common.Integration.Core.Constant
{
    public static class AutomationConstants
    {
        public static string AutomationJobOptionConfigName = "AutomationJobOptions";
        public static string AutomationPubJobOptionConfigName = "PublicationJobOptions";
        public static string AutomationPublishJobOptionConfigName = "PublishJobOptions";
        public static string AutomationCompileJobOptionConfigName = "CompileJobOptions";
    }
}
