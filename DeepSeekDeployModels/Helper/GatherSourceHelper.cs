using DeepSeekDeployModels.Enum;
using DeepSeekDeployModels.Models;
using DeepSeekDeployModels.Models.Chat;
using System.Collections.ObjectModel;

namespace DeepSeekDeployModels.Helper
{
    /// <summary>
    /// Builds the items of the chat list.
    /// </summary>
    public class GatherSourceHelper : Singleton<GatherSourceHelper>
    {
        /// <summary>
        /// 会员试用次数用尽的提示 (a tip in the middle of the chat)
        /// </summary>
        public GatherSourceModel GetVipTipText()
        {
            return new GatherSourceModel
            {
                IsLeftPosition = RoleEnum.Center,
                ReplyContent = "免费试用次数已用完，开通会员后可继续使用在线模型。",
                IsCompleteShow = true,
            };
        }

        /// <summary>
        /// 用户发送的文本
        /// </summary>
        public GatherSourceModel GetUserInfoGatherText(string content)
        {
            return GetUserInfoGatherFileText(new ObservableCollection<string>(), content);
        }

        /// <summary>
        /// 用户发送的文本与附件
        /// </summary>
        public GatherSourceModel GetUserInfoGatherFileText(ObservableCollection<string> files, string content)
        {
            return new GatherSourceModel
            {
                IsLeftPosition = RoleEnum.用户发送,
                UserItem = new UserItem { Content = content, Files = files },
                IsCompleteShow = true,
            };
        }

        /// <summary>
        /// AI回复: empty until the reply streams in
        /// </summary>
        public GatherSourceModel GetAiGather()
        {
            return new GatherSourceModel { IsLeftPosition = RoleEnum.Left };
        }
    }
}
