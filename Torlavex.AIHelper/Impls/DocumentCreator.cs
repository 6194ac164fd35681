/*
 * Concrete document creator that adds nothing to DocumentCreatorBase beyond its constructor.
 */
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper.Impls
{
    public class DocumentCreator : DocumentCreatorBase
    {
        public DocumentCreator(ChatClientConfig config) : base(config)
        {
        }
    }
}
