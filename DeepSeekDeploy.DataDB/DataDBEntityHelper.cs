/*
 * Builds new, unsaved Conversation and MessageCollection objects with CreatedAt and UpdateAt set
 * to the current local time. Id is left at zero so the identity column can assign it on insert.
 * The class derives from Singleton<DataDBEntityHelper> and keeps no state of its own.
 */
using DeepSeekDeploy.DataDB.Models;
using DeepSeekDeployModels.Helper;
using System;

namespace DeepSeekDeploy.DataDB
{

    public class DataDBEntityHelper : Singleton<DataDBEntityHelper>
    {
        /// <summary>
        /// Name, prompt and agent fields stay null here. The overloads below fill progressively
        /// more of them.
        /// </summary>
        public Conversation GetConversation()
        {
            return new Conversation()
            {
                CreatedAt = DateTime.Now,
                UpdateAt = DateTime.Now,
            };
        }

        public Conversation GetConversation(string name)
        {
            return new Conversation()
            {
                Name = name,
                CreatedAt = DateTime.Now,
                UpdateAt = DateTime.Now,
            };
        }


        public Conversation GetConversation(string name, string promptWord, string agentName, string agentDescription)
        {
            return new Conversation()
            {
                Name = name,
                CreatedAt = DateTime.Now,
                UpdateAt = DateTime.Now,
                PromptWord = promptWord,
                AgentName = agentName,
                AgentDescription = agentDescription,
            };
        }

        /// <summary>
        /// collectionId becomes the ConversationID that links the message to its conversation.
        /// Content stays null when no bytes are given.
        /// </summary>
        public MessageCollection GetMessageCollection(long collectionId, byte[] bytes = null)
        {
            return new MessageCollection()
            {
                ConversationID = collectionId,
                Content = bytes,
                CreatedAt = DateTime.Now,
                UpdateAt = DateTime.Now,
            };
        }
    }
}
