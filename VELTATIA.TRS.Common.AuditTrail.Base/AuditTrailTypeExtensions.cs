namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// The sign-in audits name the user subject as AuditTrailType.User.T_User; it is the
    /// <see cref="AuditTrailType.User"/> subject.
    /// </summary>
    public static class AuditTrailTypeExtensions
    {
        extension(AuditTrailType type)
        {
            public AuditTrailType T_User => AuditTrailType.User;
        }
    }
}
