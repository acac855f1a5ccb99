namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// The pinned dossiers widget. It is not exported: every dashboard's default settings add it
    /// themselves.
    /// </summary>
    public class PinnedDossiers : MultiRecordsWidget
    {
        public override string Name => "pinned-dossiers";

        public override string Product => "Common";

        public override string Authority => "Users";

        public override bool IsVisible => true;

        public override string Thumbnail => "pinned-dossiers.png";

        public override int DefaultRecords => 5;
    }
}
