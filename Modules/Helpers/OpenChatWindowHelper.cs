using AiHub;
using Modules.Views;
using Torlavex.AppBase;
using System.Windows;
using DeepSeekDeploy.Resources;
using AiHub.Models;
using AiHub.Helpers;
using Newtonsoft.Json;
using DeepSeekDeploy.Controls;
using DeepSeekDeploy.Controls.Models;
using DeepSeekDeployModels.Helper;
using System.Reflection;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ToastHelper = HandyControl.Controls.Toast;

namespace Modules.Helpers
{
    public class OpenChatWindowHelper
    {
        public static async Task OpenChatWindow(ModelItem openModel)
        {
            // Vector (RAG) models cannot chat; cancelling the prompt stops here, otherwise the
            // code goes on.
            if (openModel != null && openModel.Info.IsRagModel)
            {
                if (await Singleton<PopupTipHelper>.Instance.ShowCancel("", "此向量模型不支持对话，请选择其他模型", ""))
                    return;
            }

            ModelVm.Instance.CurrentModelItem = openModel;
            // A/B group a gets the external chat box; every other group gets the in-process main
            // view.
            if (AppManager.Current.ABTest.IsRole("ChatBoxTest_0430", "a"))
            {
                await OpenChatBoxWindow(openModel);
            }
            else
            {
                // Windows are found by their Name, so at most one OfficeAiMainView is opened and a
                // second request only activates it.
                bool res = Application.Current.Windows.OfType<Window>().Any(w => w.Name == "officeAiMainView");
                if (!res)
                {
                    ModelVm.Instance.CurrentModelItem = openModel;
                    var chatWindow = new OfficeAiMainView();
                    // The chat window becomes MainWindow, so it owns later dialogs that use
                    // Application.Current.MainWindow.
                    Application.Current.MainWindow = chatWindow;
                    chatWindow.Show();
                }
                else
                {
                    var window = Application.Current.Windows.OfType<Window>()
                .FirstOrDefault(w => w.Name == "officeAiMainView");
                    window.Show(); // closing the chat window only hides it
                    window.Activate();
                }
            }
        }

        public static async Task OpenChatBoxWindow(ModelItem openModel)
        {
            try
            {
                // File work runs off the UI thread, but the chat client is opened after it
                // completes, on the caller's context.
                await Task.Run(() =>
                {
                    ModelVm.Instance.Manager.CloseChatClient();
                    string configPath = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                "abc.deepseek-chatbox"
                            );
                    Directory.CreateDirectory(configPath);
                    string configFilePath = Path.Combine(configPath, "config.json");
                    // An existing config is kept as it is; the default is copied only when the
                    // file does not exist.
                    if (File.Exists(configFilePath))
                    {
                        string configJson = File.ReadAllText(configFilePath);
                    }
                    else
                    {
                        // 拷贝默认配置
                        string defaultConfig = ResourceHelper.GetTxtFile("config.json", Assembly.GetAssembly(typeof(ModelManager)));

                        File.WriteAllText(configFilePath, defaultConfig);
                    }
                    string configText = File.ReadAllText(configFilePath);
                    JObject config = JsonConvert.DeserializeObject<JObject>(configText);
                    // Only settings.ollamaModel is overwritten. Any error, such as a missing
                    // settings node, is shown and the client is not opened.
                    config["settings"]["ollamaModel"] = openModel.Info.Name;

                    File.WriteAllText(configFilePath, JsonConvert.SerializeObject(config));
                });
                ModelVm.Instance.Manager.OpenChatClient();
            }
            catch (Exception ex)
            {
                DeepSeekDeploy.Controls.Toast.ToastView.Show("打开聊天客户端失败：" + ex.Message, DeepSeekDeploy.Controls.Enums.ToastIcons.Error);
            }
        }
    }
}
