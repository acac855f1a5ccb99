/*
 * Region-level application that takes its constructors and behaviour from the core EctdApplication
 * and only changes how Unity builds and initializes it.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
	/// <summary>
	/// Summary description for Application.
	/// </summary>
	public class EctdApplication : VELTATIA.TRS.Common.Core.Logic.EctdApplication
	{
		[InjectionConstructor]
		public EctdApplication() : base()
		{
		}

		public EctdApplication(string name, string description) : base(name, description)
		{
		}

        /// <summary>
        /// Unity calls this empty method after building the object. Because it is declared with
        /// new, it hides the base Initialize instead of overriding it.
        /// </summary>
        [InjectionMethod]
        public new void Initialize()
        {
        }

    }
}
