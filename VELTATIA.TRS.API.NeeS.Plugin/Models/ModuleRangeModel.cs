/*
 * Named module range with a UseAll flag, a list of chosen modules in UseModules and a single
 * Module item. The constructor stores the given list reference without copying it, so later
 * changes by the caller show through.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class ModuleRangeModel
    {
        public ModuleRangeItemModel Module { get; set; }
        public string Name { get; set; }
        public bool UseAll { get; set; }
        public List<ModuleRangeItemModel> UseModules { get; set; }

        public ModuleRangeModel(string name, bool useAll, List<ModuleRangeItemModel> useModules, ModuleRangeItemModel module)
        {
            Name = name;
            UseAll = useAll;
            UseModules = useModules;
            Module = module;
        }

        public ModuleRangeModel()
        {

        }
    }
}
