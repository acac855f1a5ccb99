namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A validation category of a job's profile as the job options show it: its title and
    /// whether the job validates it.
    /// </summary>
    public class ValidationCategoryModel
    {
        public string Title { get; set; }

        public bool Checked { get; set; }

        public ValidationCategoryModel Data2Object(string title, bool isChecked)
        {
            Title = title;
            Checked = isChecked;
            return this;
        }
    }
}
