using System;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    /// <summary>The ESG NextGen API account the submission gateway uses.</summary>
    [Serializable]
    public class AdminSubmissionGatewayModel
    {
        public string APIHost { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Email { get; set; }
    }
}
