/*
 * Checks and prepares clone jobs for eCTD applications: detects sequence-number collisions in the
 * target application, builds per-application template tables from the database, filters sequences
 * by template and chooses the next sequence number. Application lookups go through injected
 * factories, and regional template matching is handed to the regional package's clone setting
 * logic. Exists reports problems through its ref message and treats int.MaxValue as a source
 * number with its own meaning, the value SplitMultipleSource assigns for null sources.
 */
namespace VELTATIA.TRS.eCTD.Main.Logic
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;

	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Core.Logic;
	using VELTATIA.TRS.Common.Data.Interface;
	using VELTATIA.TRS.Common.Package.Interface;
	using VELTATIA.TRS.Common.Region.Core.Base.Interface;
	using VELTATIA.TRS.Common.Region.Core.Base.Logic;
	using VELTATIA.TRS.Common.Region.Core.Package.Interface;
	using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;

	using VELTATIA.TRS.Job.Logic;

	using global::Unity;
	using IGrantedEctdApplication = VELTATIA.TRS.Common.Core.Interface.IGrantedEctdApplication;

	public class CloneLogic
	{
		#region Dependency	

		[Dependency]
		public Func<IEctdApplication> CreateEctdApplication
		{
			get;
			set;
		}

		[Dependency]
		public Func<IServiceHelper> ServiceHelper
		{
			get;
			set;
		}

		[Dependency]
		public Lazy<ITrsApplication> TrsApplication
		{
			get;
			set;
		}

		[Dependency]
		public Func<IEctdApplication> GetEctdApplication
		{
			get;
			set;
		}

		private IEctdApplication _ectdApplication
		{
			// Invokes the injected factory on every access and yields null when none is injected.
			get
			{ 
				if (CreateEctdApplication != null)
				{
					return CreateEctdApplication();
				}
				return null; 
			}
		}

        [Dependency]
        public Func<IGrantedEctdApplication> GrantedEctdApplication
        {
            get;
            set;
        }

		[Dependency]
		public Func<IDBEctdTemplateRepository> DBEctdTemplateRepository
		{
			get;
			set;
		}
		#endregion

		#region Functions
		/// <summary>
		/// Returns true with errorMsg set when the clone would collide or the destination number is
		/// invalid; returns false at once when no application with this name exists.
		/// </summary>
		public bool Exists(ref string errorMsg, string name, JobOptions options, string destinationSequenceNumber)
		{
			if (!_ectdApplication.Exists(name)) return false;
			var sequences = new ArrayList();
			// Several sources: the collision check uses each non-null submission's sequence
			// number, and the destination argument is not used.
			if (options.SourceSequenceNumbers != null && options.SourceSequenceNumbers.Count > 1)
			{
				foreach (ISubmission sub in options.SourceSequenceNumbers)
				{
					if (sub != null)
					{
						sequences.Add(sub.SequenceNumber);
					}
				}
			}
			else
			{
				// A source number of int.MaxValue means the name alone conflicts with the existing
				// application.
				if (options.SourceSequenceNumber == int.MaxValue)
				{
					errorMsg = string.Format("Application name '{0}' already exists.", name);
					return true;
				}
				try
				{
					// The destination must be one to four digits, e.g. 0012 passes and becomes 12,
					// while 12345 or 1a is rejected.
					if (!System.Text.RegularExpressions.Regex.IsMatch(destinationSequenceNumber, @"^[0-9]{1,4}$"))
					{
						errorMsg = string.Format("Sequence number '{0}' is not valid.", destinationSequenceNumber);
						return true;
					}
					var nSeq = Convert.ToInt32(destinationSequenceNumber);
					sequences.Add(nSeq);
				}
				catch
				{
					errorMsg = string.Format("Sequence number '{0}' is not valid.", destinationSequenceNumber);
					return true;
				}
			}
			var subs2 = _ectdApplication.GetSubmisisons(name);
			// The message names the first existing submission whose sequence number is among the
			// collected ones.
			foreach (ISubmission sub in subs2)
			{
				if (sequences.Contains(sub.SequenceNumber))
				{
					errorMsg = string.Format("Sequence number '{0}' already exists.", sub.Name);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds application key to (four-digit sequence number to Template), e.g. application 42,
		/// sequence 7 lands at ["42"]["0007"]. Only rows for the given applications are kept; each
		/// application ID must appear once in the collection, since Add throws on duplicates.
		/// </summary>
		public Hashtable GetTemplateTable(GrantedEctdApplicationCollection applications)
		{
			var htTable = new Hashtable();

			var appTable = new Dictionary<string, long>();
			foreach (IGrantedEctdApplication app in applications)
			{
				appTable.Add(app.Application.ID.ToString(), app.Application.ID);
			}

			var otbl = this.DBEctdTemplateRepository().GetRelatedSubmissionTemplates();
			foreach (DataRow row in otbl.Tables[0].Rows)
			{
                if (!appTable.ContainsKey(row["ApplicationKey"].ToString())) continue;

                var key1 = Convert.ToInt64(row["SequenceNumber"]).ToString("0000");
                var key2 = row["ApplicationKey"].ToString();
                
                var ht = htTable[key2] as Hashtable;
                if (ht == null)
                {
                    ht = new Hashtable();
                    htTable.Add(key2, ht);
                }
                var template = ht[key1] as Template;
                if (template == null)
                {
                    template = new Template();
                    ht.Add(key1, template);
                }
                // Rows whose Type starts with ICH fill the ICH part and all others the regional
                // part, so an ICH row and a regional row for the same sequence merge into one
                // Template; a later row of the same kind overwrites.
                if (row["Type"].ToString().StartsWith("ICH"))
                {
                    template.ICHTemplateName = row["TemplateName"].ToString();
                    template.ICHType = row["Type"].ToString();
                    template.ICHVersion = row["Version"].ToString();
                }
                else
                {
                    template.RegionalTemplateName = row["TemplateName"].ToString();
                    template.RegionalType = row["Type"].ToString();
                    template.RegionalVersion = row["Version"].ToString();
                }
			}
			return htTable;
		}

        /// <summary>
        /// True only when the submission's string form is a key of seqTemplateTable and the source
        /// template matches: ICH name ALL or equal, then regional name ALL or accepted by the
        /// regional package found for the source's regional type and version.
        /// </summary>
        public bool FilterSequence(ISubmission submission, Hashtable seqTemplateTable, VELTATIA.TRS.Common.Region.Core.Base.Interface.ITemplate _sourceTemplate)
        {
            var key = submission.ToString();
            if (!seqTemplateTable.Contains(key))
            {
                return false;
            }
            var targetTemplate = seqTemplateTable[key] as VELTATIA.TRS.Common.Region.Core.Base.Interface.ITemplate;

            if (_sourceTemplate.ICHTemplateName == "ALL" || _sourceTemplate.ICHTemplateName == targetTemplate.ICHTemplateName)
            {
                if (_sourceTemplate.RegionalTemplateName == "ALL")
                {
                    return true;
                }

                var regionalPackage = this.TrsApplication.Value.FindRegionMefPackage(_sourceTemplate.RegionalType, _sourceTemplate.RegionalVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
                var logic = regionalPackage.CloneSettingLogic;
                if (logic.IsValidRegionFromSourceTemplate(_sourceTemplate, targetTemplate))
                {
                    return true;
                }
            }
            return false;
        }
        public int GetAvailableSequenceNumber(int sourceSequenceNumber, int destinationSequenceNumber, string applicationName)
        {
            // Get Sequence number that is not used yet.
            var ectdApplication = this.GetEctdApplication().GetApplication(applicationName);
            // An existing target application continues after its last submission; for a new one
            // the destination number is used unless it is int.MaxValue, e.g. destination
            // int.MaxValue and source 5 give 5.
            if (ectdApplication != null) return this.IncrementSequence(ectdApplication);
            else
            {
                if (destinationSequenceNumber != int.MaxValue) return destinationSequenceNumber;
                return sourceSequenceNumber;
            }
        }

		/// <summary>
		/// Returns 0 when the submissions for the application's name are not a
		/// SubmissionCollection, otherwise the last sequence number plus one.
		/// </summary>
		public int IncrementSequence(IEctdApplication app)
		{
            var submissions = this._ectdApplication.GetSubmisisons(app.Name) as SubmissionCollection;

			if (submissions != null)
			{
				var lastSubmission = submissions.GetLast();
				return lastSubmission.SequenceNumber + 1;
			}
			else
				return 0;
            
		}

		/// <summary>
		/// Reads the submission's template type, version and name for the category and requires all
		/// three to equal the given template's under StringHelper.Equals.
		/// </summary>
		public bool CheckSubmissionTemplateIsSame(ISubmission submission, IEctdTemplate template, string category)
		{
			string templateType;
			string templateVersion;
			string templateName;
			submission.GetTemplateInfo(category, out templateType, out templateVersion, out templateName);
            return StringHelper.Equals(templateType, template.Type, true, true, true) && StringHelper.Equals(templateVersion, template.Version, true, true, true) && StringHelper.Equals(templateName, template.Name, true, true, true);
		}
		#endregion
	}
}
