/*
 * Re-declares the base metadata variable type here, adding no behaviour.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
  public  class MetadataVariable : VELTATIA.TRS.Common.Region.Core.Base.Logic.MetadataVariable
    {
        public MetadataVariable() : base()
        {

        }
    }


}
