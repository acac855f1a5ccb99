using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// Injection constructor lets Unity build it with no dependencies; all behaviour comes from the
    /// base.
    /// </summary>
    public class Appendix32A : VELTATIA.TRS.Common.ICH.Base.Logic.Appendix32A
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Appendix32A"/> class.
        /// </summary>
        [InjectionConstructor]
        public Appendix32A()
        {
        }
    }
}
