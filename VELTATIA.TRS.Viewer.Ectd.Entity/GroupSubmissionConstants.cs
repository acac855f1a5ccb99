/*
 * Role labels Primary, NonePrimary and Duplicated for submissions in a group.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class GroupSubmissionConstants
    { 
        public   const string PRIMARY = "Primary";
        public   const string NONEPRIMARY = "NonePrimary";
        public   const string DUPLICATED = "Duplicated";
    }
}
