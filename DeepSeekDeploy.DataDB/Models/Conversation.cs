/*
 * Maps one chat conversation to the Conversation table and also carries in-memory UI state. The
 * setters with backing fields raise change notices through OnPropertyChanged from the
 * ModelInterface base. GetDataListEnun sorts a conversation into Today, Yesterday, Last7Day or
 * More7Day by UpdateAt. UpdateAt's setter also raises notices for Name and listEnun, so anything
 * bound to the group is told to recompute it. The three IsIgnore flags are never stored in the
 * database.
 */
using DeepSeekDeployModels.Enum;
using DeepSeekDeployModels.Models;
using FreeSql.DataAnnotations;
using System;

namespace DeepSeekDeploy.DataDB.Models
{
    /// <summary>
    /// The unique index on UpdateAt forbids two conversations with the exact same UpdateAt value,
    /// so a colliding insert or update fails.
    /// </summary>
    [Table(Name = "Conversation")]
    [Index("idx_UpdateAtKey", "UpdateAt", true)]
    public class Conversation : ModelInterface
    {

        /// <summary>
        /// Identity key assigned by the database. It is zero on a newly built object.
        /// </summary>
        [Column(IsPrimary = true, IsIdentity = true)]
        public long Id { get; set; }

        private string _name;
        public string Name

        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _promptWord;
        public string PromptWord
        {
            get => _promptWord;
            set
            {
                _promptWord = value;
                OnPropertyChanged(nameof(PromptWord));
            }
        }

        private string _agentName;
        public string AgentName
        {
            get => _agentName;
            set
            {
                _agentName = value;
                OnPropertyChanged(nameof(AgentName));
            }
        }

        private string _agentDescription;
        public string AgentDescription
        {
            get => _agentDescription;
            set
            {
                _agentDescription = value;
                OnPropertyChanged(nameof(AgentDescription));
            }
        }

        /// <summary>
        /// ServerTime lets FreeSql fill this from the database's local time, and CanUpdate = false
        /// keeps updates from touching it.
        /// </summary>
        [Column(ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        private DateTime _updatedAt;
        /// <summary>
        /// Like CreatedAt, this is filled from the database's local time, but it remains updatable.
        /// </summary>
        [Column(ServerTime = DateTimeKind.Local)]
        public DateTime UpdateAt
        {
            get => _updatedAt; set
            {
                _updatedAt = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(UpdateAt));
                OnPropertyChanged(nameof(listEnun));
            }
        }
        public string Description { get; set; }
        public string RepositoryID { get; set; }

        /// <summary>
        /// Recomputed from UpdateAt and the current clock on every read, so it can change at
        /// midnight without any notification.
        /// </summary>
        public DataListEnun listEnun => GetDataListEnun();
        public string Extend1 { get; set; }
        public string Extend2 { get; set; }



        /// <summary>
        /// Worked example with today as the 10th: the 10th gives Today and the 9th gives Yesterday.
        /// The 4th through the 8th give Last7Day. The 3rd or earlier gives More7Day, as does any
        /// future date. Time of day is ignored.
        /// </summary>
        public DataListEnun GetDataListEnun()
        {
            // 检查日期是否为今天 
            if (UpdateAt.Date == DateTime.Now.Date)
            {
                return DataListEnun.Today;
            }
            // 检查日期是否为昨天 
            else if (UpdateAt.Date == DateTime.Now.AddDays(-1).Date)
            {
                return DataListEnun.Yesterday;
            }
            // 检查日期是否在最近七天内（不含今天和昨天）
            else if (UpdateAt.Date < DateTime.Now.AddDays(-1).Date && UpdateAt.Date > DateTime.Now.AddDays(-7).Date)
            {
                return DataListEnun.Last7Day;
            }
            else
            {
                return DataListEnun.More7Day;
            }
        }


        /// <summary>
        /// Defaults to false, so a freshly loaded row is never selected.
        /// </summary>
        private bool _IsSelectItem = false;
        [Column(IsIgnore = true)]
        public bool IsSelectItem
        {
            get => _IsSelectItem; set
            {
                _IsSelectItem = value;
                OnPropertyChanged(nameof(IsSelectItem));
            }
        }

        private bool _IsItemShowPopup = false;
        [Column(IsIgnore = true)]
        public bool IsItemShowPopup
        {
            get => _IsItemShowPopup; set
            {
                _IsItemShowPopup = value;
                OnPropertyChanged(nameof(IsItemShowPopup));
            }
        }

        private bool _IsUpdateItemName = false;
        [Column(IsIgnore = true)]
        public bool IsUpdateItemName
        {
            get => _IsUpdateItemName; set
            {
                _IsUpdateItemName = value;
                OnPropertyChanged(nameof(IsUpdateItemName));
            }
        }


    }
}
