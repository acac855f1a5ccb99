/*
 * Wide user record carrying identity, credentials, group and object-access lists, and dossier and
 * repository context. It keeps several keys of different widths side by side: UserKey,
 * UserKeyLong, UserKeyInt and UserId. UserGroupKey pairs a single user key with its group keys.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment;

public class User
{
    /// <summary>
    /// A list of password strings kept alongside the single Password field below; this class does
    /// not link them.
    /// </summary>
    public List<string> Passwords { get; set; }

    public long UserKeyLong { get; set; }

    public List<long> GroupKeys { get; set; }

    public List<ObjectAccess> ObjectAccess { get; set; }

    public ObjectType Type { get; set; }

    /// <summary>
    /// The int keys here sit next to long ones elsewhere in the record; they are separate fields,
    /// not views of one value.
    /// </summary>
    public int ObjectKey { get; set; }

    public int UserKeyInt { get; set; }

    public bool IsCombined { get; set; }

    public long DossierKey { get; set; }

    public int RepositoryKey { get; set; }

    public int ConnectionKey { get; set; }

    public string DossierType { get; set; }

    public long UserKey { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public string Domain { get; set; }

    public List<long> UserKeys { get; set; }

    public long GroupKey { get; set; }

    public long UserId { get; set; }

    public string Dms { get; set; }

    public string Volume { get; set; }

    public string LoggedinUserName { get; set; }

    public List<UserPreference> UserPrefs { get; set; }

    /// <summary>
    /// A plain flag. Nothing in this class encrypts or decrypts Password based on it.
    /// </summary>
    public bool IsEncrypt { get; set; }

    //for submission access
    public long SubmissionKey { get; set; }

    public int UserGroupType { get; set; }

    public string Description { get; set; }

    public bool IsSystem { get; set; }

    public int Status { get; set; }

    public string FirstName { get; set; }

    public string MiddleInitial { get; set; }

    public string LastName { get; set; }

    public string Email { get; set; }

    public UserType UserType { get; set; }
}
/// <summary>
/// One user key with its group keys; the list is null unless assigned.
/// </summary>
public class UserGroupKey
{
    public long UserKey { get; set; }
    public List<long> GroupKeys { get; set; }
}
