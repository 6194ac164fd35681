// Stand-in for the program's analytics reports. Analytics are not rebuilt: every report is
// dropped and nothing is recorded or sent.
namespace DeepSeekDeploy.Analysis
{
    public static class AnalysisReportHelper
    {
        public static void Report_AgentCount(string agentName) { }
        public static void Report_ChatFunctionCount(string modeName) { }
        public static void Report_ChatOperation(string operation) { }
        public static void Report_ClickDeploy() { }
        public static void Report_CloseDownloadDialog() { }
        public static void Report_ComputerInfo(string memory, string gpuName, string gpuMemory) { }
        public static void Report_ComputerInfoError(string item) { }
        public static void Report_CustomAgentSuccessCount() { }
        public static void Report_DownloadOtherModel() { }
        public static void Report_ModelDownloadComplete(string downloadSourceType) { }
        public static void Report_ModelDownloadCount(string modelName) { }
        public static void Report_ModelStartDownload(string downloadSourceType, string modelName) { }
        public static void Report_OpenCustomAgentCount() { }
        public static void Report_OpenDownloadDialog() { }
        public static void Report_OpenVipPage(string source) { }
        public static void Report_PreperGetComputerInfo() { }
        public static void Report_RagModelOperation(string operation) { }
    }
}
