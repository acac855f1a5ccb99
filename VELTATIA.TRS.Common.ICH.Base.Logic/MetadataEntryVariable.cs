/*
 * Exposes the core metadata entry variable type unchanged in this namespace.
 */
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
  public  class MetadataEntryVariable : Core.Logic.MetadataEntryVariable
    {
    }
}
