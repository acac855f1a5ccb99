-- Tables the DB access classes read and write, in their plainest form: the columns of the
-- Common.Data.Domain classes (with the LM tables' underscore names that the SQL uses).
-- Column names are unquoted, so PostgreSQL folds them to lower case; the readers' mixed-case
-- column names still match (Npgsql looks names up case-insensitively).

CREATE TABLE IF NOT EXISTS ipub_volume (
    volumekey            bigserial PRIMARY KEY,
    volumename           varchar(1000) NOT NULL,
    publicationkey       bigint NOT NULL,
    islocked             bigint NOT NULL DEFAULT 0,
    coverpagekey         bigint,
    masterpagekey        bigint,
    masterpagetype       integer NOT NULL DEFAULT 0,
    outputobjectkey      bigint,
    outputlocation       varchar(1500),
    sortorder            double precision NOT NULL DEFAULT 0,
    printeroutputfilekey bigint,
    outputpdfversion     varchar(100),
    isdeleted            integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ectd_alternatetitle (
    alternatetitlekey        bigserial PRIMARY KEY,
    templatenodeid           varchar,
    alternatetitle           varchar,
    category                 varchar,
    issystem                 integer
);

CREATE TABLE IF NOT EXISTS ectd_application (
    applicationkey           bigserial PRIMARY KEY,
    applicationname          varchar,
    applicationnumber        integer,
    applicationtype          varchar,
    description              varchar,
    isdeleted                integer DEFAULT 0,
    creationdate             timestamp
);

CREATE TABLE IF NOT EXISTS ectd_applicationhistory (
    historykey               bigserial PRIMARY KEY,
    applicationkey           bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar,
    subjecttype              bigint DEFAULT 1    -- the subject type (Application) that the history query reads with the row
);

CREATE TABLE IF NOT EXISTS ectd_comment (
    commentkey               bigserial PRIMARY KEY,
    leafnodekey              bigint,
    submissionkey            bigint,
    subject                  varchar,
    note                     varchar,
    attachedfile             varchar,
    commentstatus            bigint,
    commenttype              bigint,
    userkey                  bigint,
    assigneduserkey          bigint,
    parentkey                bigint,
    accesstype               bigint,
    isdeleted                bigint DEFAULT 0,
    creationdate             timestamp,
    updateddate              timestamp
);

CREATE TABLE IF NOT EXISTS ectd_commenthistory (
    historykey               bigserial PRIMARY KEY,
    commentkey               bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar
);

CREATE TABLE IF NOT EXISTS ectd_customattribute (
    customattributekey       bigserial PRIMARY KEY,
    submissionkey            bigint,
    dmsattribute             varchar,
    customvalue              varchar
);

CREATE TABLE IF NOT EXISTS ectd_customfilter (
    customfilterkey          bigserial PRIMARY KEY,
    userkey                  bigint,
    customfiltername         varchar,
    ichtemplatekey           bigint,
    regionaltemplatekey      bigint,
    ispublic                 bigint
);

CREATE TABLE IF NOT EXISTS ectd_filternode (
    filterkey                bigserial PRIMARY KEY,
    templatenodeid           varchar
);

CREATE TABLE IF NOT EXISTS ectd_foldernode (
    foldernodekey            bigserial PRIMARY KEY,
    nodegroupkey             bigint,
    submissionkey            bigint,
    templatenodeid           varchar,
    url                      varchar,
    folderpath               varchar,
    foldernodestatus         bigint,
    isdeleted                integer DEFAULT 0,
    indextmp                 bigint
);

CREATE TABLE IF NOT EXISTS ectd_foldernodehistory (
    historykey               bigserial PRIMARY KEY,
    foldernodekey            bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar
);

CREATE TABLE IF NOT EXISTS ectd_foldernodelock (
    foldernodelockkey        bigserial PRIMARY KEY,
    foldernodekey            bigint,
    submissionkey            bigint,
    lockby                   bigint,
    lockdate                 timestamp
);

CREATE TABLE IF NOT EXISTS ectd_leafnode (
    leafnodekey              bigserial PRIMARY KEY,
    foldernodekey            bigint,
    submissionkey            bigint,
    title                    varchar,
    sortorder                double precision,
    dmsrenditionkey          bigint,
    checksum                 varchar,
    leafid                   varchar,
    operation                varchar,
    modifiedfile             varchar,
    xlinkhref                varchar,
    lifecycleorigin          bigint,
    leafnodestatus           bigint,
    referenceleafnodekey     bigint,
    nodegroupkey             bigint,
    leaftype                 bigint,
    filetag                  varchar,
    siteid                   varchar,
    isdeleted                integer DEFAULT 0,
    filelocator              bigint,
    propertykey              bigint
);

CREATE TABLE IF NOT EXISTS ectd_leafnodehistory (
    historykey               bigserial PRIMARY KEY,
    leafnodekey              bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar
);

CREATE TABLE IF NOT EXISTS ectd_metadata (
    metadatakey              bigserial PRIMARY KEY,
    nodegroupkey             bigint,
    metadataname             varchar,
    metadatavalue            varchar,
    sortorder                double precision,
    ishidden                 integer,
    metadatafile             varchar,
    lastupdate               timestamp
);

CREATE TABLE IF NOT EXISTS ectd_nodegroup (
    nodegroupkey             bigserial PRIMARY KEY,
    submissionkey            bigint,
    templatekey              bigint,
    parentkey                bigint,
    parenttemplatenodeid     varchar,
    sortorder                double precision,
    isdeleted                integer DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ectd_submission (
    submissionkey            bigserial PRIMARY KEY,
    applicationkey           bigint,
    sequencenumber           bigint,
    description              varchar,
    destination              varchar,
    defaultcopyfolder        varchar,
    defaultoutputfolder      varchar,
    status                   bigint,
    isdeleted                integer DEFAULT 0,
    creationdate             timestamp,
    locatorid                varchar,
    isdetached               bigint
);

CREATE TABLE IF NOT EXISTS ectd_submissionhistory (
    historykey               bigserial PRIMARY KEY,
    submissionkey            bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar
);

CREATE TABLE IF NOT EXISTS ectd_template (
    templatekey              bigserial PRIMARY KEY,
    templatename             varchar,
    category                 varchar,
    type                     varchar,
    version                  varchar,
    parenttemplatenodeid     varchar,
    templatexml              varchar
);

CREATE TABLE IF NOT EXISTS ectd_templatemapping (
    templatemappingkey       bigserial PRIMARY KEY,
    templatenodeid           varchar,
    elementname              varchar,
    dtdtype                  varchar,
    dtdversion               varchar,
    module                   bigint
);

CREATE TABLE IF NOT EXISTS ipub_coverpage (
    coverpagekey             bigserial PRIMARY KEY,
    dmsrenditionkey          bigint,
    masterpagekey            bigint,
    masterpagetype           bigint,
    countaspage              bigint,
    isdeleted                integer DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ipub_document (
    documentkey              bigserial PRIMARY KEY,
    dmsrenditionkey          bigint,
    masterpagekey            bigint,
    masterpagetype           bigint,
    tocnodekey               bigint,
    issplit                  bigint,
    startpage                bigint,
    endpage                  bigint,
    isdeleted                integer DEFAULT 0,
    bookmarktype             integer,
    outputpdfversion         varchar,
    mergetarget              integer
);

CREATE TABLE IF NOT EXISTS ipub_explorer (
    pubexplorerkey           bigserial PRIMARY KEY,
    name                     varchar,
    type                     bigint,
    parentobjectkey          bigint,
    isdeleted                integer DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ipub_metadata (
    metadatakey              bigserial PRIMARY KEY,
    metadataname             varchar,
    metadatavalue            varchar,
    metadataentrykey         bigint,
    sortorder                double precision,
    isdeleted                integer DEFAULT 0,
    ishidden                 integer
);

CREATE TABLE IF NOT EXISTS ipub_metadataentries (
    metadataentrykey         bigserial PRIMARY KEY,
    publicationkey           bigint,
    metadataentryname        varchar,
    sortorder                double precision,
    isdeleted                integer DEFAULT 0,
    parententrykey           bigint,
    category                 varchar
);

CREATE TABLE IF NOT EXISTS ipub_node (
    nodekey                  bigserial PRIMARY KEY,
    type                     bigint,
    nodenumber               varchar,
    nodetitle                varchar,
    parentnodekey            bigint,
    sortorder                double precision,
    publicationkey           bigint,
    volumekey                bigint,
    bookmarkoptions          bigint,
    issplitdocument          bigint,
    isstartofvolume          bigint,
    omitfromtoc              bigint,
    sheetcolor               bigint,
    referenceobjectkey       bigint,
    isscaledown              bigint,
    shorttitle               varchar,
    outputmapping            varchar,
    isdeleted                integer DEFAULT 0,
    hybridoutputfilekey      bigint,
    metadataentrykey         bigint
);

CREATE TABLE IF NOT EXISTS ipub_nodehistory (
    historykey               bigserial PRIMARY KEY,
    treenodekey              bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar,
    publicationname          varchar,
    volumename               varchar
);

CREATE TABLE IF NOT EXISTS ipub_publication (
    publicationkey           bigserial PRIMARY KEY,
    publicationname          varchar,
    publicationtypekey       bigint,
    volumesize               bigint,
    masterpagekey            bigint,
    coverpagekey             bigint,
    tabkey                   bigint,
    outputlocation           varchar,
    toclocation              varchar,
    xreffont                 varchar,
    xrefformatstring         varchar,
    xrefpattern              varchar,
    xrefmargin               varchar,
    papersize                varchar,
    options                  varchar,
    isdeleted                integer DEFAULT 0,
    propertykey              bigint,
    nodecoverpagekey         integer,
    printeroptions           varchar
);

CREATE TABLE IF NOT EXISTS ipub_publicationhistory (
    historykey               bigserial PRIMARY KEY,
    publicationkey           bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar
);

CREATE TABLE IF NOT EXISTS ipub_tab (
    tabkey                   bigserial PRIMARY KEY,
    tabtemplatekey           bigint,
    masterpagekey            bigint,
    isfaceout                bigint,
    usenodenumber            bigint,
    isdeleted                integer DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ipub_tableentrynodes (
    tableentrynodekey        serial PRIMARY KEY,
    tablenodeid              bigint,
    referenceobjectid        bigint,
    text                     varchar,
    isomitted                integer,
    tableentrytype           integer
);

CREATE TABLE IF NOT EXISTS ipub_template (
    templatekey              bigserial PRIMARY KEY,
    name                     varchar,
    type                     bigint,
    dmsrenditionkey          bigint,
    options                  varchar,
    isdeleted                integer DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ipub_toccontent (
    toccontentkey            bigserial PRIMARY KEY,
    tocpdfobjectkey          bigint,
    tocwordobjectkey         bigint,
    tockey                   bigint,
    bookmarklevels           varchar,
    isdeleted                integer DEFAULT 0,
    gotolevel                integer,
    matchrules               varchar,
    referenceobjectkey       bigint
);

CREATE TABLE IF NOT EXISTS lm_annotation (
    annotation_key           bigserial PRIMARY KEY,
    document_key             bigint,
    author                   varchar,
    owner                    varchar,
    annotation_data          bytea,
    ismigrate                bigint,
    deleted                  bigint DEFAULT 0,
    private_annot_data       bytea
);

CREATE TABLE IF NOT EXISTS lm_annotationgroup (
    annotationgroup_key      bigserial PRIMARY KEY,
    annotationgroup_name     varchar
);

CREATE TABLE IF NOT EXISTS lm_annotationrelationship (
    annotationgroup_key      bigint,
    annotation_key           bigint
);

CREATE TABLE IF NOT EXISTS lm_bookmark (
    bookmark_key             bigserial PRIMARY KEY,
    document_key             bigint,
    title                    varchar,
    color                    bigint,
    style                    bigint,
    magnification            bigint,
    nameddest                varchar,
    openinwindow             bigint,
    pagejustification        bigint,
    action_type              bigint,
    destdoc_key              bigint,
    destdocname              varchar,
    dest_pg                  bigint,
    zoom                     bigint,
    destrect_l               bigint,
    destrect_r               bigint,
    destrect_t               bigint,
    destrect_b               bigint,
    isopen                   bigint,
    indent                   bigint,
    sortorder                bigint,
    parentkey                bigint,
    deleted                  integer DEFAULT 0
);

CREATE TABLE IF NOT EXISTS lm_bookmarkattribute (
    attribute_key            bigserial PRIMARY KEY,
    bookmark_key             bigint,
    author                   varchar,
    owner                    varchar,
    appcategory              varchar,
    keyword                  varchar,
    status                   bigint,
    shared                   bigint,
    isreconciled             bigint,
    ismigrate                bigint
);

CREATE TABLE IF NOT EXISTS lm_bookmarkgroup (
    bookmarkgroup_key        bigserial PRIMARY KEY,
    bookmarkgroup_name       varchar
);

CREATE TABLE IF NOT EXISTS lm_bookmarkrelationship (
    bookmarkgroup_key        bigint,
    bookmark_key             bigint
);

CREATE TABLE IF NOT EXISTS lm_dmsconfig (
    dmsconfigkey             bigserial PRIMARY KEY,
    applicationname          varchar,
    dmsrenditionkey          bigint,
    userid                   varchar,
    valuename                varchar,
    stringvalue              varchar,
    actiondate               timestamp
);

CREATE TABLE IF NOT EXISTS lm_hyperlink (
    hyperlink_key            bigserial PRIMARY KEY,
    document_key             bigint,
    source_pg                bigint,
    linkrect_l               bigint,
    linkrect_r               bigint,
    linkrect_t               bigint,
    linkrect_b               bigint,
    width                    bigint,
    highlight                bigint,
    style                    bigint,
    color                    bigint,
    linktext                 varchar,
    action_type              bigint,
    destdoc_key              bigint,
    destdocname              varchar,
    destpagetype             bigint,
    dest_pg                  bigint,
    bookmarktitle            varchar,
    nameddest                varchar,
    magnification            bigint,
    openinwindow             bigint,
    zoom                     bigint,
    destrect_l               bigint,
    destrect_r               bigint,
    destrect_t               bigint,
    destrect_b               bigint,
    deleted                  bigint DEFAULT 0
);

CREATE TABLE IF NOT EXISTS lm_hyperlink_audittrail (
    audittrail_key           bigserial PRIMARY KEY,
    hyperlink_key            bigint,
    document_key             bigint,
    user_id                  varchar,
    action                   bigint,
    actiondatetime           timestamp,
    changed_item             bigint,
    description              varchar,
    contenttype              bigint,
    appcategory              varchar
);

CREATE TABLE IF NOT EXISTS lm_leafrelation (
    leafrelationkey          bigserial PRIMARY KEY,
    productkey               integer,
    type                     integer,
    linkkey                  bigint,
    sourceleafkey            bigint,
    targetleafkey            bigint
);

CREATE TABLE IF NOT EXISTS lm_linkattribute (
    linkattribute_key        bigserial PRIMARY KEY,
    hyperlink_key            bigint,
    author                   varchar,
    owner                    varchar,
    appcategory              varchar,
    keyword                  varchar,
    status                   bigint,
    readonly                 bigint,
    sharelink                bigint,
    isreconciled             bigint,
    ismigrate                bigint
);

CREATE TABLE IF NOT EXISTS lm_linkgroup (
    linkgroup_key            bigserial PRIMARY KEY,
    linkgroup_name           varchar UNIQUE
);

CREATE TABLE IF NOT EXISTS lm_linkrelationship (
    linkgroup_key            bigint,
    hyperlink_key            bigint
);

CREATE TABLE IF NOT EXISTS val_profile (
    profilekey               bigserial PRIMARY KEY,
    name                     varchar,
    region                   varchar,
    version                  varchar,
    baseprofilename          varchar,
    owner                    varchar,
    description              varchar
);

CREATE TABLE IF NOT EXISTS val_skippedrule (
    skippedrulekey           bigserial PRIMARY KEY,
    profilekey               bigint,
    rulename                 varchar
);

CREATE TABLE IF NOT EXISTS velvovo_aclbitmap (
    aclbitmapkey             bigserial PRIMARY KEY,
    objectkey                bigint,
    objecttype               integer,
    userkey                  bigint,
    privilege                bigint,
    productkey               integer,
    bitmapdata               bytea
);

CREATE TABLE IF NOT EXISTS velvovo_aclentry (
    aclentrykey              bigserial PRIMARY KEY,
    objectkey                bigint,
    objecttype               integer,
    userkey                  bigint,
    privilege                bigint,
    productkey               integer
);

-- The system attribute is isiattr in the SQL that updates and filters the mappings and
-- VELVOVOAttr where the readers take it: one value under both names.
CREATE TABLE IF NOT EXISTS velvovo_attrmapping (
    mapkey                   bigserial PRIMARY KEY,
    maptype                  bigint,
    isiattr                  varchar,
    velvovoattr              varchar GENERATED ALWAYS AS (isiattr) STORED,
    dmsattr                  varchar,
    dmsattrtype              bigint,
    dms                      varchar,
    volume                   varchar,
    doctype                  varchar,
    inherit                  bigint,
    label                    varchar,
    showlabel                bigint,
    productkey               bigint
);

CREATE TABLE IF NOT EXISTS velvovo_attrvaluemapping (
    valuekey                 bigserial PRIMARY KEY,
    mapkey                   bigint,
    dmsvalue                 varchar,
    velvovovalue             varchar
);

CREATE TABLE IF NOT EXISTS velvovo_cachedchecksum (
    checksumkey              bigserial PRIMARY KEY,
    dmsrenditionkey          bigint,
    length                   bigint,
    checksum                 varchar,
    creationtime             timestamp,
    lastwritetime            timestamp
);

CREATE TABLE IF NOT EXISTS velvovo_config (
    configkey                bigserial PRIMARY KEY,
    configname               varchar,
    valuename                varchar,
    stringvalue              varchar
);

CREATE TABLE IF NOT EXISTS velvovo_customstatus (
    customstatuskey          bigserial PRIMARY KEY,
    statusname               varchar,
    statustype               varchar,
    issystem                 integer
);

CREATE TABLE IF NOT EXISTS velvovo_dmsdocument (
    dmsdocumentkey           bigserial PRIMARY KEY,
    dms                      varchar,
    volume                   varchar,
    initialid                varchar,
    referencepath            varchar,
    name                     varchar,
    creationdate             timestamp
);

CREATE TABLE IF NOT EXISTS velvovo_dmsrendition (
    dmsrenditionkey          bigserial PRIMARY KEY,
    dmsversionkey            bigint,
    contenttype              varchar,
    isprimaryrendition       integer,
    pagecount                bigint,
    status                   varchar
);

CREATE TABLE IF NOT EXISTS velvovo_dmsversion (
    dmsversionkey            bigserial PRIMARY KEY,
    dmsdocumentkey           bigint,
    versionid                varchar,
    versionlabel             varchar,
    updateddate              timestamp
);

CREATE TABLE IF NOT EXISTS velvovo_healthmonitor (
    id                       bigserial PRIMARY KEY,
    instancename             varchar,
    alias                    varchar,
    type                     integer,
    instancedata             varchar,
    lastmodified             timestamp
);

CREATE TABLE IF NOT EXISTS velvovo_jobqueue (
    jobkey                   bigserial PRIMARY KEY,
    jobtype                  bigint,
    jobstatus                bigint,
    username                 varchar,
    itemkey                  bigint,
    subitemkey               bigint,
    priority                 bigint,
    options                  varchar,
    servername               varchar,
    creationdate             timestamp,
    startdate                timestamp,
    enddate                  timestamp,
    parameter                varchar,
    error                    integer,
    warning                  integer,
    productkey               integer,
    itemname                 varchar,
    subitemname              varchar,
    information              bigint
);

CREATE TABLE IF NOT EXISTS velvovo_jobqueuehistory (
    historykey               bigserial PRIMARY KEY,
    jobkey                   bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar
);

CREATE TABLE IF NOT EXISTS velvovo_metadatamaster (
    metadatakey              bigserial PRIMARY KEY,
    metadataname             varchar,
    metadatavalue            varchar,
    ishidden                 integer DEFAULT 0,
    isdeleted                integer DEFAULT 0
);

CREATE TABLE IF NOT EXISTS velvovo_metadataname (
    metadatanamekey          bigserial PRIMARY KEY,
    name                     varchar,
    exploreruse              integer,
    systemuse                integer
);

CREATE TABLE IF NOT EXISTS velvovo_metadatavalue (
    metadatavaluekey         bigserial PRIMARY KEY,
    metadatanamekey          bigint,
    subpubmappingkey         bigint,
    value                    varchar,
    hintproductkey           bigint,
    hintsourcekey            bigint,
    ishidden                 integer,
    lastupdated              timestamp
);

CREATE TABLE IF NOT EXISTS velvovo_missingdata (
    datakey                  bigserial PRIMARY KEY,
    subpubkey                bigint,
    nodename                 varchar,
    filename                 varchar,
    missingdatakey           integer
);

CREATE TABLE IF NOT EXISTS velvovo_missingdatahistory (
    historykey               bigserial PRIMARY KEY,
    missingdatakey           bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar
);

CREATE TABLE IF NOT EXISTS velvovo_myreview (
    reviewkey                bigserial PRIMARY KEY,
    userkey                  bigint,
    nodekey                  bigint,
    productkey               bigint,
    fromuser                 bigint,
    comments                 varchar
);

CREATE TABLE IF NOT EXISTS velvovo_notificationmessage (
    notificationmessagekey   bigserial PRIMARY KEY,
    username                 varchar,
    message                  varchar,
    status                   integer,
    deleted                  integer DEFAULT 0,
    messagetype              integer,
    createdate               timestamp,
    messagetext              varchar,
    isread                   integer
);

CREATE TABLE IF NOT EXISTS velvovo_objecttree (
    objectkey                bigserial PRIMARY KEY,
    parentkey                bigint,
    parenttype               bigint,
    childkey                 bigint,
    childtype                bigint,
    info                     varchar,
    objectstatus             integer
);

CREATE TABLE IF NOT EXISTS velvovo_processlog (
    logkey                   bigserial PRIMARY KEY,
    jobkey                   bigint,
    itemkey                  bigint,
    subitemkey               bigint,
    processtype              integer,
    processdate              timestamp,
    subjectkey               bigint,
    subjecttype              bigint,
    errortype                bigint,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar,
    leafid                   varchar
);

CREATE TABLE IF NOT EXISTS velvovo_products (
    productkey               bigserial PRIMARY KEY,
    productname              varchar,
    productversion           varchar,
    lastupdated              timestamp,
    patchnumber              varchar
);

CREATE TABLE IF NOT EXISTS velvovo_property (
    propertykey              bigserial PRIMARY KEY,
    parentkey                bigint,
    name                     varchar
);

CREATE TABLE IF NOT EXISTS velvovo_propertyvalue (
    propertyvaluekey         bigserial PRIMARY KEY,
    propertykey              bigint,
    name                     varchar,
    typecode                 integer,
    value                    varchar
);

CREATE TABLE IF NOT EXISTS velvovo_registry (
    registrykey              bigserial PRIMARY KEY,
    parentkey                bigint,
    name                     varchar
);

CREATE TABLE IF NOT EXISTS velvovo_registryvalue (
    registryvaluekey         bigserial PRIMARY KEY,
    registrykey              bigint,
    name                     varchar,
    typecode                 bigint,
    value                    varchar
);

CREATE TABLE IF NOT EXISTS velvovo_subpubmapping (
    subpubmappingkey         bigserial PRIMARY KEY,
    submissionkey            bigint,
    publicationkey           bigint,
    parentkey                integer
);

CREATE TABLE IF NOT EXISTS velvovo_usergroup (
    userkey                  bigserial PRIMARY KEY,
    type                     integer,
    username                 varchar,
    description              varchar,
    issystem                 integer,
    encryptedpassword        varchar,
    status                   bigint,
    firstname                varchar,
    middleinitial            varchar,
    lastname                 varchar,
    email                    varchar,
    lastlogondate            timestamp,
    passwordchangedate       timestamp,
    domain                   varchar,
    ssoprofile               varchar,
    federateduser            varchar,
    usercategory             integer,
    isdeleted                integer DEFAULT 0,
    mfasecretkey             varchar
);

CREATE TABLE IF NOT EXISTS velvovo_userhistory (
    historykey               bigserial PRIMARY KEY,
    userkey                  bigint,
    actioncode               bigint,
    username                 varchar,
    actiondate               timestamp,
    reasonforchange          varchar,
    stringresourceid         varchar,
    param0                   varchar,
    param1                   varchar,
    param2                   varchar,
    param3                   varchar,
    param4                   varchar,
    param5                   varchar
);

CREATE TABLE IF NOT EXISTS velvovo_usermapping (
    usermappingkey           bigserial PRIMARY KEY,
    userkey                  bigint,
    dms                      varchar,
    volume                   varchar,
    mappedusername           varchar,
    encryptedpassword        varchar
);

-- The missing data rows that MissingDataDBAccess reads and inserts (its own columns, not those
-- of velvovo_missingdata).
CREATE TABLE IF NOT EXISTS ism_missingdata (
    datakey                  bigserial PRIMARY KEY,
    subpubmappingkey         bigint,
    nodename                 varchar,
    filename                 varchar,
    missingdatakey           integer
);

-- Archived rows keep the columns of the tables they are moved from.
CREATE TABLE IF NOT EXISTS lm_hyperlinkarchive (LIKE lm_hyperlink);
CREATE TABLE IF NOT EXISTS lm_linkattributearchive (LIKE lm_linkattribute);
CREATE TABLE IF NOT EXISTS lm_leafrelationarchive (LIKE lm_leafrelation);
CREATE TABLE IF NOT EXISTS lm_bookmarkarchive (LIKE lm_bookmark);
CREATE TABLE IF NOT EXISTS lm_bookmarkattributearchive (LIKE lm_bookmarkattribute);
CREATE TABLE IF NOT EXISTS lm_annotationarchive (LIKE lm_annotation);
