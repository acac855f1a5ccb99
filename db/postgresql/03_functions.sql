-- The procedures whose parameters do not map one to one onto one table's columns: other names,
-- parameters sent by branch, composite keys and deleted marks. Called as 02's are.

CREATE OR REPLACE FUNCTION spapplicationinsert(p_applicationname varchar, p_applicationnumber bigint,
    p_applicationtype varchar, p_description varchar, p_creationdate timestamp, OUT applicationkey bigint)
AS $$
    INSERT INTO ectd_application (applicationname, applicationnumber, applicationtype, description, creationdate)
    VALUES (p_applicationname, p_applicationnumber, p_applicationtype, p_description, p_creationdate)
    RETURNING applicationkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spapplicationupdate(p_applicationkey bigint, p_applicationname varchar,
    p_applicationnumber bigint, p_applicationtype varchar, p_description varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_application SET applicationname = p_applicationname, applicationnumber = p_applicationnumber,
            applicationtype = p_applicationtype, description = p_description
        WHERE applicationkey = p_applicationkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

-- A deleted application is kept and marked; the lookups by name skip it.
CREATE OR REPLACE FUNCTION spapplicationdelete(p_applicationkey bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_application SET isdeleted = 1 WHERE applicationkey = p_applicationkey AND isdeleted = 0
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

-- Renames a sequence: the sequence numbers come as zero-padded text; returns how many rows it changed.
CREATE OR REPLACE FUNCTION spsequencenumberedit(p_submissionkey bigint, p_newsequencenumber varchar,
    p_oldsequencenumber varchar, OUT reval integer)
AS $$
    WITH changed AS (
        UPDATE ectd_submission SET sequencenumber = p_newsequencenumber::bigint
        WHERE submissionkey = p_submissionkey AND sequencenumber = p_oldsequencenumber::bigint
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmannotgroupinsert(p_annotationgroup_name varchar, OUT annotation_key bigint)
AS $$
    INSERT INTO lm_annotationgroup (annotationgroup_name) VALUES (p_annotationgroup_name)
    RETURNING annotationgroup_key;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmannotrelationshipinsert(p_annotation_key bigint, p_annotationgroup_key bigint)
RETURNS integer AS $$
    WITH changed AS (
        INSERT INTO lm_annotationrelationship (annotation_key, annotationgroup_key)
        VALUES (p_annotation_key, p_annotationgroup_key)
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmannotrelationshipdelete(p_annotation_key bigint, p_annotationgroup_key bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM lm_annotationrelationship
        WHERE annotation_key = p_annotation_key AND annotationgroup_key = p_annotationgroup_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmbookmarkrelationshipinsert(p_bookmark_key bigint, p_bookmarkgroup_key bigint)
RETURNS integer AS $$
    WITH changed AS (
        INSERT INTO lm_bookmarkrelationship (bookmark_key, bookmarkgroup_key)
        VALUES (p_bookmark_key, p_bookmarkgroup_key)
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmbookmarkrelationshipdelete(p_bookmark_key bigint, p_bookmarkgroup_key bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM lm_bookmarkrelationship
        WHERE bookmark_key = p_bookmark_key AND bookmarkgroup_key = p_bookmarkgroup_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmlinkrelationshipinsert(p_hyperlink_key bigint, p_linkgroup_key bigint)
RETURNS integer AS $$
    WITH changed AS (
        INSERT INTO lm_linkrelationship (hyperlink_key, linkgroup_key) VALUES (p_hyperlink_key, p_linkgroup_key)
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmlinkrelationshipdelete(p_hyperlink_key bigint, p_linkgroup_key bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM lm_linkrelationship WHERE hyperlink_key = p_hyperlink_key AND linkgroup_key = p_linkgroup_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmbookmarkentryinsert(p_document_key bigint, p_title varchar, p_color bigint,
    p_style bigint, p_magnification bigint, p_nameddest varchar, p_openinwindow bigint, p_pagejustification bigint,
    p_action_type bigint, p_destdoc_key bigint, p_destdocname varchar, p_dest_pg bigint, p_zoom bigint,
    p_destrect_l bigint, p_destrect_r bigint, p_destrect_t bigint, p_destrect_b bigint, p_isopen bigint,
    p_indent bigint, p_sortorder double precision, p_parentkey bigint, p_deleted bigint, OUT bookmark_key bigint)
AS $$
    INSERT INTO lm_bookmark (document_key, title, color, style, magnification, nameddest, openinwindow,
        pagejustification, action_type, destdoc_key, destdocname, dest_pg, zoom, destrect_l, destrect_r,
        destrect_t, destrect_b, isopen, indent, sortorder, parentkey, deleted)
    VALUES (p_document_key, p_title, p_color, p_style, p_magnification, p_nameddest, p_openinwindow,
        p_pagejustification, p_action_type, p_destdoc_key, p_destdocname, p_dest_pg, p_zoom, p_destrect_l,
        p_destrect_r, p_destrect_t, p_destrect_b, p_isopen, p_indent, p_sortorder, p_parentkey, p_deleted)
    RETURNING bookmark_key;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmbookmarkentryupdate(p_bookmark_key bigint, p_document_key bigint, p_title varchar,
    p_color bigint, p_style bigint, p_magnification bigint, p_nameddest varchar, p_openinwindow bigint,
    p_pagejustification bigint, p_action_type bigint, p_destdoc_key bigint, p_destdocname varchar, p_dest_pg bigint,
    p_zoom bigint, p_destrect_l bigint, p_destrect_r bigint, p_destrect_t bigint, p_destrect_b bigint,
    p_isopen bigint, p_indent bigint, p_sortorder double precision, p_parentkey bigint, p_deleted bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE lm_bookmark SET document_key = p_document_key, title = p_title, color = p_color, style = p_style,
            magnification = p_magnification, nameddest = p_nameddest, openinwindow = p_openinwindow,
            pagejustification = p_pagejustification, action_type = p_action_type, destdoc_key = p_destdoc_key,
            destdocname = p_destdocname, dest_pg = p_dest_pg, zoom = p_zoom, destrect_l = p_destrect_l,
            destrect_r = p_destrect_r, destrect_t = p_destrect_t, destrect_b = p_destrect_b, isopen = p_isopen,
            indent = p_indent, sortorder = p_sortorder, parentkey = p_parentkey, deleted = p_deleted
        WHERE bookmark_key = p_bookmark_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

-- Bookmark and link entries are marked with the deleted value the caller gives.
CREATE OR REPLACE FUNCTION prlmbookmarkentrydelete(p_bookmark_key bigint, p_deleted bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE lm_bookmark SET deleted = p_deleted WHERE bookmark_key = p_bookmark_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmlinkentrydelete(p_hyperlink_key bigint, p_deleted bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE lm_hyperlink SET deleted = p_deleted WHERE hyperlink_key = p_hyperlink_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmdmsconfiginsert(p_applicationname varchar, p_dmsrenditionkey bigint, p_userid varchar,
    p_valuename varchar, p_stringvalue varchar, p_actiondate timestamp, OUT dmsconfigkey bigint)
AS $$
    INSERT INTO lm_dmsconfig (applicationname, dmsrenditionkey, userid, valuename, stringvalue, actiondate)
    VALUES (p_applicationname, p_dmsrenditionkey, p_userid, p_valuename, p_stringvalue, p_actiondate)
    RETURNING dmsconfigkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmdmsconfigupdate(p_applicationname varchar, INOUT p_dmsrenditionkey bigint, p_userid varchar,
    p_valuename varchar, p_stringvalue varchar, p_actiondate timestamp)
AS $$
    UPDATE lm_dmsconfig SET applicationname = p_applicationname, userid = p_userid, stringvalue = p_stringvalue,
        actiondate = p_actiondate
    WHERE dmsrenditionkey = p_dmsrenditionkey AND valuename = p_valuename
    RETURNING dmsrenditionkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovocachedchecksuminfoinsert(p_dmsrenditionkey bigint, p_creationtime timestamp,
    p_lastwritetime timestamp, p_length bigint, p_checksum varchar, OUT checksumkey bigint)
AS $$
    INSERT INTO velvovo_cachedchecksum (dmsrenditionkey, creationtime, lastwritetime, length, checksum)
    VALUES (p_dmsrenditionkey, p_creationtime, p_lastwritetime, p_length, p_checksum)
    RETURNING checksumkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovocachedchecksuminfoupdate(p_checksumkey bigint, p_dmsrenditionkey bigint,
    p_creationtime timestamp, p_lastwritetime timestamp, p_length bigint, p_checksum varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_cachedchecksum SET dmsrenditionkey = p_dmsrenditionkey, creationtime = p_creationtime,
            lastwritetime = p_lastwritetime, length = p_length, checksum = p_checksum
        WHERE checksumkey = p_checksumkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovodmsdocumentinsert(p_dms varchar, p_volume varchar, p_initialid varchar,
    p_referencepath varchar, p_name varchar, p_creationdate timestamp, OUT dmsdocumentkey bigint)
AS $$
    INSERT INTO velvovo_dmsdocument (dms, volume, initialid, referencepath, name, creationdate)
    VALUES (p_dms, p_volume, p_initialid, p_referencepath, p_name, p_creationdate)
    RETURNING dmsdocumentkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovodmsdocumentupdate(p_dmsdocumentkey bigint, p_dms varchar, p_volume varchar,
    p_initialid varchar, p_referencepath varchar, p_name varchar, p_creationdate timestamp)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_dmsdocument SET dms = p_dms, volume = p_volume, initialid = p_initialid,
            referencepath = p_referencepath, name = p_name, creationdate = p_creationdate
        WHERE dmsdocumentkey = p_dmsdocumentkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovodmsversioninsert(p_dmsdocumentkey bigint, p_versionid varchar,
    p_versionlabel varchar, p_updateddate timestamp, OUT dmsversionkey bigint)
AS $$
    INSERT INTO velvovo_dmsversion (dmsdocumentkey, versionid, versionlabel, updateddate)
    VALUES (p_dmsdocumentkey, p_versionid, p_versionlabel, p_updateddate)
    RETURNING dmsversionkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovodmsversionupdate(p_dmsversionkey bigint, p_dmsdocumentkey bigint,
    p_versionid varchar, p_versionlabel varchar, p_updateddate timestamp)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_dmsversion SET dmsdocumentkey = p_dmsdocumentkey, versionid = p_versionid,
            versionlabel = p_versionlabel, updateddate = p_updateddate
        WHERE dmsversionkey = p_dmsversionkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spmetadatainsert(p_nodegroupkey bigint, p_metadataname varchar, p_metadatavalue varchar,
    p_sortorder double precision, OUT metadatakey bigint)
AS $$
    INSERT INTO ectd_metadata (nodegroupkey, metadataname, metadatavalue, sortorder)
    VALUES (p_nodegroupkey, p_metadataname, p_metadatavalue, p_sortorder)
    RETURNING metadatakey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubmetadatainsert(p_metadataentrykey bigint, p_metadataname varchar,
    p_metadatavalue varchar, p_sortorder double precision, OUT metadatakey bigint)
AS $$
    INSERT INTO ipub_metadata (metadataentrykey, metadataname, metadatavalue, sortorder)
    VALUES (p_metadataentrykey, p_metadataname, p_metadatavalue, p_sortorder)
    RETURNING metadatakey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubmetadataupdate(p_metadatakey bigint, p_metadatavalue varchar, p_sortorder double precision)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_metadata SET metadatavalue = p_metadatavalue, sortorder = p_sortorder
        WHERE metadatakey = p_metadatakey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sptemplateinsert(p_templatename varchar, p_category varchar, p_type varchar,
    p_version varchar, p_parenttemplatenodeid varchar, p_templatexml text, OUT templatekey bigint)
AS $$
    INSERT INTO ectd_template (templatename, category, type, version, parenttemplatenodeid, templatexml)
    VALUES (p_templatename, p_category, p_type, p_version, p_parenttemplatenodeid, p_templatexml)
    RETURNING templatekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sptemplateupdate(p_templatekey bigint, p_templatename varchar, p_category varchar,
    p_type varchar, p_version varchar, p_parenttemplatenodeid varchar, p_templatexml text)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_template SET templatename = p_templatename, category = p_category, type = p_type,
            version = p_version, parenttemplatenodeid = p_parenttemplatenodeid, templatexml = p_templatexml
        WHERE templatekey = p_templatekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sptemplateappendtemplatexml(p_templatekey bigint, p_templatexml text)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_template SET templatexml = coalesce(templatexml, '') || p_templatexml
        WHERE templatekey = p_templatekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovojobqueuehistoryinsert(p_jobqueuekey bigint, p_actioncode integer, p_username varchar,
    p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar,
    p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO velvovo_jobqueuehistory (jobkey, actioncode, username, actiondate, reasonforchange, stringresourceid,
        param0, param1, param2, param3, param4, param5)
    VALUES (p_jobqueuekey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid,
        p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovomissingdatahistoryinsert(p_missingdatakey bigint, p_actioncode integer, p_username varchar,
    p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar,
    p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO velvovo_missingdatahistory (missingdatakey, actioncode, username, actiondate, reasonforchange,
        stringresourceid, param0, param1, param2, param3, param4, param5)
    VALUES (p_missingdatakey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid,
        p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubnodehistoryinsert(p_treenodekey bigint, p_actioncode integer, p_username varchar,
    p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar,
    p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO ipub_nodehistory (treenodekey, actioncode, username, actiondate, reasonforchange, stringresourceid,
        param0, param1, param2, param3, param4, param5)
    VALUES (p_treenodekey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid,
        p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubpublicationhistoryinsert(p_publicationkey bigint, p_actioncode integer, p_username varchar,
    p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar,
    p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO ipub_publicationhistory (publicationkey, actioncode, username, actiondate, reasonforchange,
        stringresourceid, param0, param1, param2, param3, param4, param5)
    VALUES (p_publicationkey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid,
        p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovometadatavalueinsert(p_metadatanamekey bigint, p_subpubmappingkey bigint,
    p_value varchar, p_hintproductkey bigint, p_hintsourcekey bigint, p_lastupdated timestamp, OUT metadatavaluekey bigint)
AS $$
    INSERT INTO velvovo_metadatavalue (metadatanamekey, subpubmappingkey, value, hintproductkey, hintsourcekey, lastupdated)
    VALUES (p_metadatanamekey, p_subpubmappingkey, p_value, p_hintproductkey, p_hintsourcekey, p_lastupdated)
    RETURNING metadatavaluekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spmissingdatainsert(p_subpubmappingkey bigint, p_nodename varchar, p_filename varchar,
    p_missingdatakey bigint, OUT datakey bigint)
AS $$
    INSERT INTO ism_missingdata (subpubmappingkey, nodename, filename, missingdatakey)
    VALUES (p_subpubmappingkey, p_nodename, p_filename, p_missingdatakey)
    RETURNING datakey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovomyreviewinsert(p_userkey bigint, p_nodekey bigint, p_productkey bigint,
    p_fromuser bigint, p_comments varchar, OUT reviewkey bigint)
AS $$
    INSERT INTO velvovo_myreview (userkey, nodekey, productkey, fromuser, comments)
    VALUES (p_userkey, p_nodekey, p_productkey, p_fromuser, p_comments)
    RETURNING reviewkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spisiobjecttree(p_parentkey bigint, p_parenttype bigint, p_childkey bigint,
    p_childtype bigint, p_info varchar, p_objectstatus bigint, OUT objectkey bigint)
AS $$
    INSERT INTO velvovo_objecttree (parentkey, parenttype, childkey, childtype, info, objectstatus)
    VALUES (p_parentkey, p_parenttype, p_childkey, p_childtype, p_info, p_objectstatus)
    RETURNING objectkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovoprocessloginsert(p_jobkey bigint, p_itemkey bigint, p_subitemkey bigint,
    p_processtype integer, p_processdate timestamp, p_subjectkey bigint, p_subjecttype integer, p_errortype integer,
    p_stringresourceid varchar, p_param0 text, p_param1 text, p_param2 text, p_param3 text, p_param4 text,
    p_param5 text, p_leafid varchar, OUT logkey bigint)
AS $$
    INSERT INTO velvovo_processlog (jobkey, itemkey, subitemkey, processtype, processdate, subjectkey, subjecttype,
        errortype, stringresourceid, param0, param1, param2, param3, param4, param5, leafid)
    VALUES (p_jobkey, p_itemkey, p_subitemkey, p_processtype, p_processdate, p_subjectkey, p_subjecttype,
        p_errortype, p_stringresourceid, p_param0, p_param1, p_param2, p_param3, p_param4, p_param5, p_leafid)
    RETURNING logkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spproductsinsert(p_productname varchar, p_productversion varchar, p_lastupdated timestamp,
    p_patchnumber varchar, OUT productkey bigint)
AS $$
    INSERT INTO velvovo_products (productname, productversion, lastupdated, patchnumber)
    VALUES (p_productname, p_productversion, p_lastupdated, p_patchnumber)
    RETURNING productkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spinsertproperty(p_parentkey bigint, p_name varchar, OUT propertykey bigint)
AS $$
    INSERT INTO velvovo_property (parentkey, name) VALUES (p_parentkey, p_name)
    RETURNING propertykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spinsertpropertyvalue(p_propertykey bigint, p_name varchar, p_typecode bigint,
    p_value varchar, OUT propertyvaluekey bigint)
AS $$
    INSERT INTO velvovo_propertyvalue (propertykey, name, typecode, value)
    VALUES (p_propertykey, p_name, p_typecode, p_value)
    RETURNING propertyvaluekey;
$$ LANGUAGE sql;

-- The registry inserts take the key as an input too, and return the new one.
CREATE OR REPLACE FUNCTION insertregistry(p_registrykey bigint, p_parentkey bigint, p_name text, OUT registrykey bigint)
AS $$
    INSERT INTO velvovo_registry (parentkey, name) VALUES (p_parentkey, p_name)
    RETURNING registrykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION insertregistryvalue(p_registryvaluekey bigint, p_registrykey bigint, p_name varchar, p_typecode bigint,
    p_value varchar, OUT registryvaluekey bigint)
AS $$
    INSERT INTO velvovo_registryvalue (registrykey, name, typecode, value)
    VALUES (p_registrykey, p_name, p_typecode, p_value)
    RETURNING registryvaluekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtabinsert(p_tabtemplatekey bigint, p_masterpagekey bigint, p_isfaceout integer,
    p_usenodenumber integer, OUT tabkey bigint)
AS $$
    INSERT INTO ipub_tab (tabtemplatekey, masterpagekey, isfaceout, usenodenumber)
    VALUES (p_tabtemplatekey, p_masterpagekey, p_isfaceout, p_usenodenumber)
    RETURNING tabkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtableentryinsert(p_tablenodeid bigint, p_referenceobjectid bigint, p_text varchar,
    p_isomitted integer, p_tableentrytype integer, OUT tableentrynodekey bigint)
AS $$
    INSERT INTO ipub_tableentrynodes (tablenodeid, referenceobjectid, text, isomitted, tableentrytype)
    VALUES (p_tablenodeid, p_referenceobjectid, p_text, p_isomitted, p_tableentrytype)
    RETURNING tableentrynodekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtableentryupdate(p_tableentrynodekey bigint, p_tablenodeid bigint,
    p_referenceobjectid bigint, p_text varchar, p_isomitted integer, p_tableentrytype integer)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_tableentrynodes SET tablenodeid = p_tablenodeid, referenceobjectid = p_referenceobjectid,
            text = p_text, isomitted = p_isomitted, tableentrytype = p_tableentrytype
        WHERE tableentrynodekey = p_tableentrynodekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtableentrydelete(p_tableentrynodekey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ipub_tableentrynodes WHERE tableentrynodekey = p_tableentrynodekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtoccontentinsert(p_tocpdfobjectkey bigint, p_tocwordobjectkey bigint, p_tockey bigint,
    p_bookmarklevels varchar, p_referenceobjectkey bigint, p_gotolevel smallint, p_matchrules varchar,
    OUT toccontentkey bigint)
AS $$
    INSERT INTO ipub_toccontent (tocpdfobjectkey, tocwordobjectkey, tockey, bookmarklevels, referenceobjectkey,
        gotolevel, matchrules)
    VALUES (p_tocpdfobjectkey, p_tocwordobjectkey, p_tockey, p_bookmarklevels, p_referenceobjectkey,
        p_gotolevel, p_matchrules)
    RETURNING toccontentkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtoccontentupdate(p_toccontentkey bigint, p_tocpdfobjectkey bigint,
    p_tocwordobjectkey bigint, p_tockey bigint, p_bookmarklevels varchar, p_referenceobjectkey bigint,
    p_gotolevel smallint, p_matchrules varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_toccontent SET tocpdfobjectkey = p_tocpdfobjectkey, tocwordobjectkey = p_tocwordobjectkey,
            tockey = p_tockey, bookmarklevels = p_bookmarklevels, referenceobjectkey = p_referenceobjectkey,
            gotolevel = p_gotolevel, matchrules = p_matchrules
        WHERE toccontentkey = p_toccontentkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtoccontentdelete(p_toccontentkey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ipub_toccontent WHERE toccontentkey = p_toccontentkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

-- The registry as RegistryDBAccess and RegistryValueDBAccess read and write it: keys (Id, ParentId,
-- Name) and values (Id, KeyId, Name, TypeCode, Value). Deleting a key drops its values.
CREATE OR REPLACE FUNCTION openregistry()
RETURNS TABLE (id bigint, parentid bigint, name varchar)
AS $$
    SELECT registrykey, parentkey, name FROM velvovo_registry ORDER BY registrykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION updateregistry(p_registrykey bigint, p_parentkey bigint, p_name varchar)
RETURNS void
AS $$
    UPDATE velvovo_registry SET parentkey = p_parentkey, name = p_name WHERE registrykey = p_registrykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION deleteregistry(p_registrykey bigint, p_parentkey bigint, p_name varchar)
RETURNS void
AS $$
    DELETE FROM velvovo_registryvalue WHERE registrykey = p_registrykey;
    DELETE FROM velvovo_registry WHERE registrykey = p_registrykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION openregistryvalue()
RETURNS TABLE (id bigint, keyid bigint, name varchar, typecode bigint, value varchar)
AS $$
    SELECT registryvaluekey, registrykey, name, typecode, value FROM velvovo_registryvalue ORDER BY registryvaluekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION updateregistryvalue(p_registryvaluekey bigint, p_registrykey bigint, p_name varchar,
    p_typecode bigint, p_value varchar)
RETURNS void
AS $$
    UPDATE velvovo_registryvalue SET registrykey = p_registrykey, name = p_name, typecode = p_typecode, value = p_value
    WHERE registryvaluekey = p_registryvaluekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION deleteregistryvalue(p_registryvaluekey bigint, p_registrykey bigint, p_name bigint,
    p_typecode bigint, p_value varchar)
RETURNS void
AS $$
    DELETE FROM velvovo_registryvalue WHERE registryvaluekey = p_registryvaluekey;
$$ LANGUAGE sql;

-- The update and delete beside spinsertpropertyvalue (delete gets the same five parameters,
-- only the key counts), the release of the section locks older than the cut-off, and a sequence's
-- attach (0) or detach (1). Each returns how many rows it changed.
CREATE OR REPLACE FUNCTION spupdatepropertyvalue(p_propertyvaluekey bigint, p_propertykey bigint, p_name varchar,
    p_typecode bigint, p_value varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_propertyvalue SET propertykey = p_propertykey, name = p_name, typecode = p_typecode, value = p_value
        WHERE propertyvaluekey = p_propertyvaluekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spdeletepropertyvalue(p_propertyvaluekey bigint, p_propertykey bigint, p_name varchar,
    p_typecode bigint, p_value varchar)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM velvovo_propertyvalue WHERE propertyvaluekey = p_propertyvaluekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spfoldernodelockdeletebylimiteddatetime(p_limiteddatetime timestamp)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ectd_foldernodelock WHERE lockdate < p_limiteddatetime
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spsubmissionattachdetach(p_submissionkey bigint, p_isdetached bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_submission SET isdetached = p_isdetached WHERE submissionkey = p_submissionkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;
