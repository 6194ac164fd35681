using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DeepSeekDeployModels.Enum;
using DeepSeekDeployModels.Helper;
using DeepSeekDeployModels.Models;
using Xunit;

namespace DeepSeekDeploy.Tests.Controls
{
    public class ZipByteHelperTests
    {
        [Fact]
        public async Task ConversationRoundTripsThroughTheStoredBytes()
        {
            var chat = new ObservableCollection<GatherSourceModel>
            {
                GatherSourceHelper.Instance.GetUserInfoGatherFileText(new ObservableCollection<string> { "a.pdf" }, "你好"),
                GatherSourceHelper.Instance.GetAiGather(),
            };
            // Set so that non-empty think and reply text and the completed flag are checked
            // through the round trip.
            chat[1].ThinkContent = "The user asked: 你好";
            chat[1].ReplyContent = "You said: 你好";
            chat[1].IsCompleteShow = true;

            byte[] bytes = await Singleton<ZipByteHelper>.Instance.SerializeAndCompressAsync(chat);
            Assert.Equal(new byte[] { 0x1F, 0x8B }, new[] { bytes[0], bytes[1] }); // GZip
            var back = await Singleton<ZipByteHelper>.Instance.DecompressAndDeserializeAsync<ObservableCollection<GatherSourceModel>>(bytes);

            Assert.Equal(2, back.Count);
            Assert.Equal(RoleEnum.Right, back[0].IsLeftPosition);
            Assert.Equal("你好", back[0].UserItem.Content);
            Assert.Equal(new[] { "a.pdf" }, back[0].UserItem.Files);
            Assert.Equal(RoleEnum.Left, back[1].IsLeftPosition);
            // The AI item has no UserItem, and it comes back null rather than as an empty object.
            Assert.Null(back[1].UserItem);
            Assert.Equal("The user asked: 你好", back[1].ThinkContent);
            Assert.Equal("You said: 你好", back[1].ReplyContent);
            Assert.True(back[1].IsCompleteShow);

            // A message row saved without content opens as nothing.
            Assert.Null(await Singleton<ZipByteHelper>.Instance.DecompressAndDeserializeAsync<ObservableCollection<GatherSourceModel>>(null));
        }
    }
}
