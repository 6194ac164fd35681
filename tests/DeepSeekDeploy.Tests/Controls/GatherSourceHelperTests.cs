using System.Collections.ObjectModel;
using DeepSeekDeployModels.Enum;
using DeepSeekDeployModels.Helper;
using Xunit;

namespace DeepSeekDeploy.Tests.Controls
{
    public class GatherSourceHelperTests
    {
        [Fact]
        public void SentMessageWithFilesBecomesAUserItemThenAnEmptyAiItem()
        {
            var files = new ObservableCollection<string> { "a.docx", "b.pdf" };
            // Files and text go into the user item unchanged, and the item sits on the Right.
            var user = GatherSourceHelper.Instance.GetUserInfoGatherFileText(files, "总结这些文件");
            // The user side is Right: the history rebuild and the conversation title look for it.
            Assert.Equal(RoleEnum.Right, user.IsLeftPosition);
            Assert.Equal(RoleEnum.用户发送, user.IsLeftPosition);
            Assert.Equal("总结这些文件", user.UserItem.Content);
            Assert.Equal(files, user.UserItem.Files);
            // A message with text only keeps its content the same way.
            Assert.Equal("只有文字", GatherSourceHelper.Instance.GetUserInfoGatherText("只有文字").UserItem.Content);

            var ai = GatherSourceHelper.Instance.GetAiGather();
            Assert.Equal(RoleEnum.Left, ai.IsLeftPosition);
            // The AI item starts with empty strings, not null, and is not complete.
            Assert.Equal("", ai.ReplyContent);
            Assert.Equal("", ai.ThinkContent);
            Assert.False(ai.IsCompleteShow);

            // The tip sits in the Center and carries its own reply text.
            var tip = GatherSourceHelper.Instance.GetVipTipText();
            Assert.Equal(RoleEnum.Center, tip.IsLeftPosition);
            Assert.False(string.IsNullOrEmpty(tip.ReplyContent));
        }
    }
}
