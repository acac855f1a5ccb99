/*
 * Holds a set of independent boolean flags with public setters, each false until a caller sets it;
 * the class has no logic of its own.
 */
namespace VELTATIA.TRS.Common.Data.Logic
{
   public class ElementStatus
   {
        public ElementStatus()
        {

		}
		public bool AddButton { get; set; }
		public bool IconRemove { get; set; }
		public bool AllColumns { get; set; }
		public bool ProductCol { get; set; }
		public bool SubstanceCol { get; set; }
		public bool DosageFormCol { get; set; }
		public bool DosageStrengthCol { get; set; }
		public bool ManufacturerCol { get; set; }
		public bool FolderNameCol { get; set; }
		public bool BottopUp { get; set; }
		public bool BottomDown { get; set; }
          public bool isAppendix32 { get; set; }
          public bool isChkChecked{ get; set; }
      }

}
