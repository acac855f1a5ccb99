/*
 * Reports whether the DMS agent is alive; the first read changes the cached Unknown state to True,
 * so with this code every read returns true.
 */
using VELTATIA.TRS.Common.Win.Interface.Enums;

namespace VELTATIA.TRS.Pub.Framework.Logic.Utilities
{
    public class AgentAliveUtilities
    {
        private NullableBool _isDmsAgentAlive = NullableBool.Unknown;
        public bool IsDmsAgentAlive
        {
            get
            {
                if (_isDmsAgentAlive == NullableBool.Unknown)
                {
                    _isDmsAgentAlive = NullableBool.True;
                    return true;
                }

                return _isDmsAgentAlive == NullableBool.True;
            }
        }
    }
}
