// Stand-in for TRSOBJ, the desktop product's old COM object library, which is not to be had here.
// Only its AltTitleCategory enum is named: AlternateTitle.GetTitles passes a category's name as the
// ectd_alternatetitle.category value it selects by. No caller names a member, so none is written.
namespace TRSOBJ
{
    public enum AltTitleCategory
    {
    }
}
