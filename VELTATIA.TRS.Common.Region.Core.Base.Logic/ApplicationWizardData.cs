/*
 * Holds the wizard type and the application for a wizard, and hands out submission and node group
 * objects from injected factories.
 */
using VELTATIA.TRS.Common.Core.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class ApplicationWizardData
    {
        [Dependency]
        public System.Func<ISubmission> CreateSubmission { get; set; }
        [Dependency]
        public System.Func<INodeGroup> CreateNodeGroup { get; set; }

        public ApplicationWizardData(string wizType, EctdApplication app)
        {
            WizardType = wizType;
            Application = app;
        }

        /// <summary>
        /// No instance is cached here: each read calls the factory again, and the result is null
        /// while no factory is injected.
        /// </summary>
        public ISubmission Submission
        {
            get
            {
                if (CreateSubmission != null) return CreateSubmission();
                else return null;
            }
        }


        /// <summary>
        /// Ich, Regional and RegionalMetadata all call the same node group factory and differ only
        /// in name, so reading one twice may yield two separate objects.
        /// </summary>
        public INodeGroup Ich
        {
            get
            {
                if (CreateNodeGroup != null) return CreateNodeGroup();
                else return null;
            }
        }

        public INodeGroup Regional
        {
            get
            {
                if (CreateNodeGroup != null) return CreateNodeGroup();
                else return null;
            }
        }

        public INodeGroup RegionalMetadata
        {
            get
            {
                if (CreateNodeGroup != null) return CreateNodeGroup();
                else return null;
            }
        }

        public string WizardType = "";
        public EctdApplication Application = null;
    }
}
