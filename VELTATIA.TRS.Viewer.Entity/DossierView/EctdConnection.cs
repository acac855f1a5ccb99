using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// Connection settings for a publishing database. Each validator belongs to a named ruleset, so
    /// a check runs only when its ruleset is requested.
    /// </summary>
    [DataContract]
    public class EctdConnection
    {
        [DataMember]
        public int Key { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [NotNullValidator(MessageTemplate = "ECTDXpress.ConnName.RequiredFieldMsg", Ruleset = "ConnectionName")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.ConnName.RequiredFieldMsg", Ruleset = "ConnectionName")]
        [DataMember]
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the DB.
        /// </summary>
        /// <value>The type of the DB.</value>
         [DataMember]
        public DatabaseType DBType { get; set; }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        [NotNullValidator(MessageTemplate = "ECTDXpress.DataSourceORA.RequiredFieldMsg", Ruleset = "DataSourceOra")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.DataSourceORA.RequiredFieldMsg", Ruleset = "DataSourceOra")]
        [NotNullValidator(MessageTemplate = "ECTDXpress.DataSourceSQL.RequiredFieldMsg", Ruleset = "DataSource")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.DataSourceSQL.RequiredFieldMsg", Ruleset = "DataSource")]
        [DataMember]
        public string DataSource { get; set; }

        /// <summary>
        /// Gets or sets the DB user.
        /// </summary>
        /// <value>The DB user.</value>
        [NotNullValidator(MessageTemplate = "ECTDXpress.DbUserORA.RequiredFieldMsg", Ruleset = "DBUserOra")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.DbUserORA.RequiredFieldMsg", Ruleset = "DBUserOra")]
        [NotNullValidator(MessageTemplate = "ECTDXpress.DbUserSQL.RequiredFieldMsg", Ruleset = "DBUser")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.DbUserSQL.RequiredFieldMsg", Ruleset = "DBUser")]
        [DataMember]
        public string DBUser { get; set; }

        /// <summary>
        /// Gets or sets the DB password.
        /// </summary>
        /// <value>The DB password.</value>
        [NotNullValidator(MessageTemplate = "ECTDXpress.DbPassORA.RequiredFieldMsg", Ruleset = "DBPasswordOra")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.DbPassORA.RequiredFieldMsg", Ruleset = "DBPasswordOra")]
        [NotNullValidator(MessageTemplate = "ECTDXpress.DbPassSQL.RequiredFieldMsg", Ruleset = "DBPassword")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.DbPassSQL.RequiredFieldMsg", Ruleset = "DBPassword")]
        [DataMember]
        public string DBPassword { get; set; }

        /// <summary>
        /// Gets or sets the ectd user.
        /// </summary>
        /// <value>The ectd user.</value>
        [NotNullValidator(MessageTemplate = "ECTDXpress.EctdUser.RequiredFieldMsg", Ruleset = "EctdUser")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.EctdUser.RequiredFieldMsg", Ruleset = "EctdUser")]
        [DataMember]
        public string EctdUser { get; set; }

        /// <summary>
        /// Gets or sets the ectd password.
        /// </summary>
        /// <value>The ectd password.</value>
        [NotNullValidator(MessageTemplate = "ECTDXpress.EctdPass.RequiredFieldMsg", Ruleset = "EctdPassword")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.EctdPass.RequiredFieldMsg", Ruleset = "EctdPassword")]
        [DataMember]
        public string EctdPassword { get; set; }

        /// <summary>
        /// Gets or sets the catalog.
        /// </summary>
        /// <value>The catalog.</value>
        [NotNullValidator(MessageTemplate = "ECTDXpress.Catalog.RequiredFieldMsg", Ruleset = "Catalog")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "ECTDXpress.Catalog.RequiredFieldMsg", Ruleset = "Catalog")]
        [DataMember]
        public string Catalog { get; set; }

        /// <summary>
        /// These credentials carry no validators, so no ruleset checks them.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }


        [DataMember]
        public string UserDomain { get; set; }

        [DataMember]
        public string UserPassword { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [DataMember]
        public int Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the updating by.
        /// </summary>
        /// <value>The updating by.</value>
        [DataMember]
        public string UpdatingBy { get; set; }

        /// <summary>
        /// Gets or sets the API address URL.
        /// </summary>
        /// <value>The API address URL.</value>
        [DataMember]
        public string ApiAddressUrl { get; set; }

        /// <summary>
        /// Gets or sets the schema.
        /// </summary>
        /// <value>The schema.</value>
        [DataMember]
        public string Schema { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        [DataMember]
        public int Port { get; set; }
    }
}
