namespace VELTATIA.TRS.Viewer.SubmissionGateway.DataAccess.Interface
{
    /// <summary>The gateway's data access; the service only hands it to the gateway business.</summary>
    public interface IESGNextGenDBAccess
    {
    }
}
