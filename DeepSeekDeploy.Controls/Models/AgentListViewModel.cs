/*
 * Shows a dialog that lists agents, filters them by type and returns the one the user picks. The
 * constructor first loads AgentList.json from the data directory's Agent folder into
 * GlobalConfig.Agents. It then copies that list into Agents, so filtering only rebuilds the
 * displayed copy. Adding an agent appends it to both lists and writes the whole global list back
 * to the same file. The write is skipped when the earlier read failed, which _agentFileUnreadable
 * records between the two steps.
 */
using Common.Ai;
using Common.Ai.Models;
using DeepSeekDeploy.Analysis;
using DeepSeekDeploy.Controls.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Torlavex.AppBase;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace DeepSeekDeploy.Controls.Models
{
    public class AgentListViewModel : ViewModelBase, HandyControl.Tools.Extension.IDialogResultable<AgentItem>
    {
        public AgentItem Result { get; set; }
        public Action CloseAction { get; set; }
        public ICommand CloseCommand { get; }
        public ICommand TypesChangedCommand { get; }
        public ICommand AgentChangedCommand { get; }
        public ICommand AddAgentCommand { get; }

        /// <summary>
        /// Set when AgentList.json exists but could not be read; the file is then not overwritten.
        /// </summary>
        private bool _agentFileUnreadable;

        private ObservableCollection<AgentItem> agents;
        public ObservableCollection<AgentItem> Agents
        {
            get { return agents; }
            set { agents = value; RaisePropertyChanged("Agents"); }
        }
        private bool isShowNullTip;
        public bool IsShowNullTip
        {
            get { return isShowNullTip; }
            set { isShowNullTip = value; RaisePropertyChanged("IsShowNullTip"); }
        }

        private AgentItem currentDisplayAgent;
        public AgentItem CurrentDisplayAgent
        {
            get { return currentDisplayAgent; }
            set { currentDisplayAgent = value; RaisePropertyChanged("CurrentDisplayAgent"); }
        }


        private ObservableCollection<string> agentTypes;
        public ObservableCollection<string> AgentTypes
        {
            get { return agentTypes; }
            set { agentTypes = value; RaisePropertyChanged("AgentTypes"); }
        }

        /// <summary>
        /// Starts at the same value that TypesChanged treats as showing every agent.
        /// </summary>
        private string currentAgentTypes="全部";

        public string CurrentAgentTypes
        {
            get { return currentAgentTypes; }
            set { currentAgentTypes = value; RaisePropertyChanged("CurrentAgentTypes"); }
        }



        public AgentListViewModel()
        {
            CloseCommand = new RelayCommand(Close);
            TypesChangedCommand = new RelayCommand<SelectionChangedEventArgs>(TypesChanged);
            AgentChangedCommand = new RelayCommand(AgentChanged);
            AddAgentCommand = new RelayCommand(AddAgent);

            // The type list is a copy of GlobalConfig.AgentTypes, so changes to it do not reach
            // the global list.
            AgentTypes = new ObservableCollection<string>(GlobalConfig.AgentTypes);

            // 在加载Agents之前，先尝试从本地文件中加载
            LoadLocalAgents();

            // This must follow LoadLocalAgents so the displayed list holds the agents read from
            // the file and not only the built-in ones.
            Agents = new ObservableCollection<AgentItem>(GlobalConfig.Agents);
        }

        /// <summary>
        /// Reads DataDir/Agent/AgentList.json. A missing file changes nothing and leaves the flag
        /// false. Any exception, whether from reading or from JSON parsing, sets
        /// _agentFileUnreadable so that AddAgent will not overwrite the file.
        /// </summary>
        private void LoadLocalAgents()
        {
            try
            {
                string dataDir = AppManager.Current.DataManager.DataDir;
                string agentDir = Path.Combine(dataDir, "Agent");
                string filePath = Path.Combine(agentDir, "AgentList.json");

                if (File.Exists(filePath))
                {
                    string json = File.ReadAllText(filePath);
                    var localAgents = JsonConvert.DeserializeObject<List<AgentItem>>(json);
                    
                    // A null or empty list keeps the GlobalConfig.Agents already in memory.
                    // Otherwise its contents are replaced in place.
                    if (localAgents != null && localAgents.Count > 0)
                    {
                        // 更新GlobalConfig中的Agents列表，保持与原来的引用关系
                        GlobalConfig.Agents.Clear();
                        foreach (var agent in localAgents)
                        {
                            GlobalConfig.Agents.Add(agent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 记录错误但不影响程序运行
                _agentFileUnreadable = true;
                System.Diagnostics.Debug.WriteLine($"加载Agent列表失败: {ex.Message}");
            }
        }

        /// <summary>
        /// The add-agent dialog yields null when it is closed without an agent, and then only the
        /// null-tip state is refreshed. The file write saves GlobalConfig.Agents, the full list,
        /// and not the possibly filtered Agents.
        /// </summary>
        private async void AddAgent()
        {
            AnalysisReportHelper.Report_OpenCustomAgentCount();
            var result = await Dialog.Show(new AddAgentView()).GetResultAsync<AgentItem>();
            if (result != null)
            {
                Agents.Add(result);
                GlobalConfig.Agents.Add(result);
                
                // 保存新的Agent列表到本地
                try
                {
                    // A file that could not be read keeps the agents saved in it.
                    if (_agentFileUnreadable)
                    {
                        // Throwing sends control to the catch below, so the user sees the same
                        // failure toast as for a write error.
                        throw new IOException("AgentList.json could not be read and is kept as it is.");
                    }
                    string dataDir = AppManager.Current.DataManager.DataDir;
                    string agentDir = Path.Combine(dataDir, "Agent");
                    
                    // 确保目录存在
                    if (!Directory.Exists(agentDir))
                    {
                        Directory.CreateDirectory(agentDir);
                    }

                    string fileName = "AgentList.json";
                    string filePath = Path.Combine(agentDir, fileName);

                    // 将Agent列表序列化为JSON格式
                    string json = JsonConvert.SerializeObject(GlobalConfig.Agents, Formatting.Indented);
                    // WriteAllText replaces the whole file with the indented JSON of every agent
                    // in GlobalConfig.Agents.
                    File.WriteAllText(filePath, json);
                }
                catch (Exception ex)
                {
                    // The user is told that the agent is not kept after a restart.
                    System.Diagnostics.Debug.WriteLine($"保存Agent列表到本地失败: {ex.Message}");
                    Toast.ToastView.Show($"保存Agent列表到本地失败: {ex.Message}");
                }
            }

            // If Agents were null, null <= 0 would be false and the tip would be hidden.
            if (Agents?.Count <= 0 )
            {
                IsShowNullTip = true;
            }else
            {
                IsShowNullTip = false;
            }
        }

        private void Close()
        {
            CloseAction?.Invoke();
        }

        private void TypesChanged(SelectionChangedEventArgs args)
        {
            // Reads the one newly selected category; an event with no added items changes nothing.
            if (args.AddedItems.Count == 0) return;
            var type = args.AddedItems[0] as string;
            // A null item (one that is not a string) or the all-types entry shows every agent. Any
            // other value keeps only the agents whose Type matches exactly. For example, a type
            // that no agent has gives an empty list and shows the null tip.
            if (type == null || type == "全部")
            {
                Agents = new ObservableCollection<AgentItem>(GlobalConfig.Agents);
            }
            else
            {
                Agents = new ObservableCollection<AgentItem>(GlobalConfig.Agents.Where(a => a.Type == type));
            }

            if (Agents?.Count <= 0)
            {
                IsShowNullTip = true;
            }
            else
            {
                IsShowNullTip = false;
            }
        }

        /// <summary>
        /// Result may be null if no agent is selected. AppLeftViewModel.OpenAgent treats a null
        /// result as no choice.
        /// </summary>
        private void AgentChanged()
        {
            Result = CurrentDisplayAgent;

            CloseAction?.Invoke();
        }
    }
}
