/*
 * A payload class holding a single string, set through the constructor and still settable
 * afterward.
 */
namespace DeepSeekDeploy.Controls.MessageEvent
{
    public class DeleteAllData
    {
        public DeleteAllData(string content)
        {
            Content = content;
        }

        public string Content { get; set; }
    }
}
