/*
 * Dotted column names, each the "ichMetadata." prefix followed by a camel-case field. The eleven
 * constants share their names with the properties of IchMetadata and the lists of
 * IchMetaDataInfoModel; for example, DosageForm is "ichMetadata.dosageForm".
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class ICHColumn
    {
        public const string Substance = "ichMetadata.substance";
        public const string Manufacturer = "ichMetadata.manufacturer";
        public const string Product = "ichMetadata.product";
        public const string DosageForm = "ichMetadata.dosageForm";
        public const string Excipient = "ichMetadata.excipient";
        public const string Indication = "ichMetadata.indication";
        public const string NovelExcipient = "ichMetadata.novelExcipient";
        public const string Container = "ichMetadata.container";
        public const string Facility = "ichMetadata.facility";
        public const string Component = "ichMetadata.component";
        public const string Descriptor = "ichMetadata.descriptor";

    }
}
