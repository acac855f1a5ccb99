namespace VELTATIA.TRS.Common.Core.Logic.ValidationEngine
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Common.Core.Interface.ValidationEngine;
    using Common.Data.Domain;
    using Common.Data.Logic;
    using Common.Utility.Helper.Extensions;
    using global::Unity;
    using WCF.DB.Repository.Interface;

    /// <summary>
    /// A rule a validation profile switches off: one val_skippedrule row. Its name is the rule's.
    /// </summary>
    public class SkippedRule : NameObject, ISkippedRule
    {
        [Dependency]
        public Func<IDBSkippedRuleRepository> GetDBSkippedRuleRepository { get; set; }

        [Dependency]
        public Func<ISkippedRule> CreateSkippedRule { get; set; }

        public ValSkippedRule DataModel { get; set; } = new ValSkippedRule();

        public override long ID
        {
            get => DataModel.SkippedRuleKey;
            set => DataModel.SkippedRuleKey = value;
        }

        public override string Name
        {
            get => DataModel.RuleName;
            set => DataModel.RuleName = value;
        }

        public long ProfileKey
        {
            get => DataModel.ProfileKey;
            set => DataModel.ProfileKey = value;
        }

        public string RuleName
        {
            get => DataModel.RuleName;
            set => DataModel.RuleName = value;
        }

        public IList<ISkippedRule> GetSkippedRules(long profileKey)
        {
            using (IDBSkippedRuleRepository repository = GetDBSkippedRuleRepository())
            {
                return repository.GetSkippedRules(profileKey).Tables[0].Rows.Cast<DataRow>().Select(row =>
                {
                    ISkippedRule rule = CreateSkippedRule();
                    rule.DataModel = Data2Object(row);
                    return rule;
                }).ToList();
            }
        }

        public ValSkippedRule Data2Object(DataRow row)
        {
            return row.ConvertToModel<ValSkippedRule>();
        }

        public void InsertDb()
        {
            using (IDBSkippedRuleRepository repository = GetDBSkippedRuleRepository())
                ID = repository.AddNew(DataModel) ?? 0;
        }

        public void UpdateDb()
        {
            using (IDBSkippedRuleRepository repository = GetDBSkippedRuleRepository())
                repository.Update(DataModel);
        }

        public void DeleteDb()
        {
            using (IDBSkippedRuleRepository repository = GetDBSkippedRuleRepository())
                repository.Delete(ID);
        }
    }
}
