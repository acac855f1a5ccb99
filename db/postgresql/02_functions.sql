-- The stored procedures the DB access classes call, as functions: DBAccess calls a procedure as
-- "SELECT * FROM name(inputs)". Output parameters come back as the columns of the first row;
-- a procedure that changes rows and has no output returns how many rows it changed.

CREATE OR REPLACE FUNCTION spipubvolumeinsert(
    p_volumename varchar, p_publicationkey bigint, p_islocked bigint, p_coverpagekey bigint,
    p_masterpagekey bigint, p_masterpagetype integer, p_outputobjectkey bigint,
    p_outputlocation varchar, p_sortorder double precision, p_printeroutputfilekey bigint,
    p_outputpdfversion varchar, OUT volumekey bigint)
AS $$
    INSERT INTO ipub_volume (volumename, publicationkey, islocked, coverpagekey, masterpagekey,
        masterpagetype, outputobjectkey, outputlocation, sortorder, printeroutputfilekey, outputpdfversion)
    VALUES (p_volumename, p_publicationkey, p_islocked, p_coverpagekey, p_masterpagekey,
        p_masterpagetype, p_outputobjectkey, p_outputlocation, p_sortorder, p_printeroutputfilekey, p_outputpdfversion)
    RETURNING volumekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubvolumeupdate(
    p_volumekey bigint, p_volumename varchar, p_publicationkey bigint, p_islocked bigint,
    p_coverpagekey bigint, p_masterpagekey bigint, p_masterpagetype integer, p_outputobjectkey bigint,
    p_outputlocation varchar, p_sortorder double precision, p_printeroutputfilekey bigint,
    p_outputpdfversion varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_volume SET volumename = p_volumename, publicationkey = p_publicationkey,
            islocked = p_islocked, coverpagekey = p_coverpagekey, masterpagekey = p_masterpagekey,
            masterpagetype = p_masterpagetype, outputobjectkey = p_outputobjectkey,
            outputlocation = p_outputlocation, sortorder = p_sortorder,
            printeroutputfilekey = p_printeroutputfilekey, outputpdfversion = p_outputpdfversion
        WHERE volumekey = p_volumekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

-- A deleted volume is kept and marked, so Find, GetLockStatus and GetVolumes skip it.
CREATE OR REPLACE FUNCTION spipubvolumedelete(p_volumekey bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_volume SET isdeleted = 1 WHERE volumekey = p_volumekey AND isdeleted = 0
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

-- Inserts return the new key; updates and deletes return how many rows they changed.

CREATE OR REPLACE FUNCTION prlmannotentrydelete(p_annotation_key bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM lm_annotation WHERE annotation_key = p_annotation_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmannotentryinsert(p_document_key bigint, p_author varchar, p_owner varchar, p_annotation_data bytea, p_private_annot_data bytea, p_ismigrate bigint, p_deleted bigint, OUT annotation_key bigint)
AS $$
    INSERT INTO lm_annotation (document_key, author, owner, annotation_data, private_annot_data, ismigrate, deleted)
    VALUES (p_document_key, p_author, p_owner, p_annotation_data, p_private_annot_data, p_ismigrate, p_deleted)
    RETURNING annotation_key;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmbookmarkattrentryinsert(p_bookmark_key bigint, p_author varchar, p_owner varchar, p_appcategory varchar, p_keyword varchar, p_status bigint, p_shared bigint, p_isreconciled bigint, p_ismigrate bigint, OUT attribute_key bigint)
AS $$
    INSERT INTO lm_bookmarkattribute (bookmark_key, author, owner, appcategory, keyword, status, shared, isreconciled, ismigrate)
    VALUES (p_bookmark_key, p_author, p_owner, p_appcategory, p_keyword, p_status, p_shared, p_isreconciled, p_ismigrate)
    RETURNING attribute_key;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmbookmarkattrentryupdate(p_bookmark_key bigint, p_author varchar, p_owner varchar, p_appcategory varchar, p_keyword varchar, p_status bigint, p_shared bigint, p_isreconciled bigint, p_ismigrate bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE lm_bookmarkattribute SET author = p_author, owner = p_owner, appcategory = p_appcategory, keyword = p_keyword, status = p_status, shared = p_shared, isreconciled = p_isreconciled, ismigrate = p_ismigrate
        WHERE bookmark_key = p_bookmark_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmbookmarkgroupinsert(p_bookmarkgroup_name varchar, OUT bookmarkgroup_key bigint)
AS $$
    INSERT INTO lm_bookmarkgroup (bookmarkgroup_name)
    VALUES (p_bookmarkgroup_name)
    RETURNING bookmarkgroup_key;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmleafrelationinsert(p_productkey bigint, p_type bigint, p_linkkey bigint, p_sourceleafkey bigint, p_targetleafkey bigint, OUT leafrelationkey bigint)
AS $$
    INSERT INTO lm_leafrelation (productkey, type, linkkey, sourceleafkey, targetleafkey)
    VALUES (p_productkey, p_type, p_linkkey, p_sourceleafkey, p_targetleafkey)
    RETURNING leafrelationkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmlinkattrentryinsert(p_hyperlink_key bigint, p_author varchar, p_owner varchar, p_appcategory varchar, p_keyword varchar, p_status bigint, p_readonly bigint, p_sharelink bigint, p_isreconciled bigint, p_ismigrate bigint, OUT linkattribute_key bigint)
AS $$
    INSERT INTO lm_linkattribute (hyperlink_key, author, owner, appcategory, keyword, status, readonly, sharelink, isreconciled, ismigrate)
    VALUES (p_hyperlink_key, p_author, p_owner, p_appcategory, p_keyword, p_status, p_readonly, p_sharelink, p_isreconciled, p_ismigrate)
    RETURNING linkattribute_key;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmlinkattrentryupdate(p_hyperlink_key bigint, p_author varchar, p_owner varchar, p_appcategory varchar, p_keyword varchar, p_status bigint, p_readonly bigint, p_sharelink bigint, p_isreconciled bigint, p_ismigrate bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE lm_linkattribute SET author = p_author, owner = p_owner, appcategory = p_appcategory, keyword = p_keyword, status = p_status, readonly = p_readonly, sharelink = p_sharelink, isreconciled = p_isreconciled, ismigrate = p_ismigrate
        WHERE hyperlink_key = p_hyperlink_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmlinkaudittrailentryinsert(p_hyperlink_key bigint, p_document_key bigint, p_user_id varchar, p_action bigint, p_actiondatetime timestamp, p_changed_item bigint, p_description varchar, p_contenttype bigint, p_appcategory varchar, OUT audittrail_key bigint)
AS $$
    INSERT INTO lm_hyperlink_audittrail (hyperlink_key, document_key, user_id, action, actiondatetime, changed_item, description, contenttype, appcategory)
    VALUES (p_hyperlink_key, p_document_key, p_user_id, p_action, p_actiondatetime, p_changed_item, p_description, p_contenttype, p_appcategory)
    RETURNING audittrail_key;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmlinkentryinsert(p_document_key bigint, p_source_pg bigint, p_linkrect_l bigint, p_linkrect_r bigint, p_linkrect_t bigint, p_linkrect_b bigint, p_width bigint, p_highlight bigint, p_style bigint, p_color bigint, p_linktext varchar, p_action_type bigint, p_destdoc_key bigint, p_destdocname varchar, p_destpagetype bigint, p_dest_pg bigint, p_bookmarktitle varchar, p_nameddest varchar, p_magnification bigint, p_openinwindow bigint, p_zoom bigint, p_destrect_l bigint, p_destrect_r bigint, p_destrect_t bigint, p_destrect_b bigint, p_deleted bigint, OUT hyperlink_key bigint)
AS $$
    INSERT INTO lm_hyperlink (document_key, source_pg, linkrect_l, linkrect_r, linkrect_t, linkrect_b, width, highlight, style, color, linktext, action_type, destdoc_key, destdocname, destpagetype, dest_pg, bookmarktitle, nameddest, magnification, openinwindow, zoom, destrect_l, destrect_r, destrect_t, destrect_b, deleted)
    VALUES (p_document_key, p_source_pg, p_linkrect_l, p_linkrect_r, p_linkrect_t, p_linkrect_b, p_width, p_highlight, p_style, p_color, p_linktext, p_action_type, p_destdoc_key, p_destdocname, p_destpagetype, p_dest_pg, p_bookmarktitle, p_nameddest, p_magnification, p_openinwindow, p_zoom, p_destrect_l, p_destrect_r, p_destrect_t, p_destrect_b, p_deleted)
    RETURNING hyperlink_key;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmlinkentryupdate(p_hyperlink_key bigint, p_document_key bigint, p_source_pg bigint, p_linkrect_l bigint, p_linkrect_r bigint, p_linkrect_t bigint, p_linkrect_b bigint, p_width bigint, p_highlight bigint, p_style bigint, p_color bigint, p_linktext varchar, p_action_type bigint, p_destdoc_key bigint, p_destdocname varchar, p_destpagetype bigint, p_dest_pg bigint, p_bookmarktitle varchar, p_nameddest varchar, p_magnification bigint, p_openinwindow bigint, p_zoom bigint, p_destrect_l bigint, p_destrect_r bigint, p_destrect_t bigint, p_destrect_b bigint, p_deleted bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE lm_hyperlink SET document_key = p_document_key, source_pg = p_source_pg, linkrect_l = p_linkrect_l, linkrect_r = p_linkrect_r, linkrect_t = p_linkrect_t, linkrect_b = p_linkrect_b, width = p_width, highlight = p_highlight, style = p_style, color = p_color, linktext = p_linktext, action_type = p_action_type, destdoc_key = p_destdoc_key, destdocname = p_destdocname, destpagetype = p_destpagetype, dest_pg = p_dest_pg, bookmarktitle = p_bookmarktitle, nameddest = p_nameddest, magnification = p_magnification, openinwindow = p_openinwindow, zoom = p_zoom, destrect_l = p_destrect_l, destrect_r = p_destrect_r, destrect_t = p_destrect_t, destrect_b = p_destrect_b, deleted = p_deleted
        WHERE hyperlink_key = p_hyperlink_key
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION prlmlinkgroupinsert(p_linkgroup_name varchar, OUT linkgroup_key bigint)
AS $$
    INSERT INTO lm_linkgroup (linkgroup_name)
    VALUES (p_linkgroup_name)
    ON CONFLICT (linkgroup_name) DO UPDATE SET linkgroup_name = excluded.linkgroup_name
    RETURNING linkgroup_key;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spapplicationhistoryinsert(p_applicationkey bigint, p_actioncode integer, p_username varchar, p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar, p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO ectd_applicationhistory (applicationkey, actioncode, username, actiondate, reasonforchange, stringresourceid, param0, param1, param2, param3, param4, param5)
    VALUES (p_applicationkey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid, p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spattrmappinginsert(p_maptype bigint, p_velvovoattr varchar, p_dmsattr varchar, p_dmsattrtype bigint, p_dms varchar, p_volume varchar, p_doctype varchar, p_inherit integer, p_label varchar, p_showlabel integer, p_productkey integer, OUT mapkey bigint)
AS $$
    INSERT INTO velvovo_attrmapping (maptype, isiattr, dmsattr, dmsattrtype, dms, volume, doctype, inherit, label, showlabel, productkey)
    VALUES (p_maptype, p_velvovoattr, p_dmsattr, p_dmsattrtype, p_dms, p_volume, p_doctype, p_inherit, p_label, p_showlabel, p_productkey)
    RETURNING mapkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spattrvaluemappinginsert(p_mapkey bigint, p_dmsvalue varchar, p_velvovovalue varchar, OUT valuekey bigint)
AS $$
    INSERT INTO velvovo_attrvaluemapping (mapkey, dmsvalue, velvovovalue)
    VALUES (p_mapkey, p_dmsvalue, p_velvovovalue)
    RETURNING valuekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spattrvaluemappingupdate(p_valuekey bigint, p_velvovovalue varchar, p_dmsvalue varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_attrvaluemapping SET velvovovalue = p_velvovovalue, dmsvalue = p_dmsvalue
        WHERE valuekey = p_valuekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spcommenthistoryinsert(p_commentkey bigint, p_actioncode integer, p_username varchar, p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar, p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO ectd_commenthistory (commentkey, actioncode, username, actiondate, reasonforchange, stringresourceid, param0, param1, param2, param3, param4, param5)
    VALUES (p_commentkey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid, p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spcustomattributedelete(p_customattributekey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ectd_customattribute WHERE customattributekey = p_customattributekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spcustomattributeinsert(p_submissionkey bigint, p_dmsattribute varchar, p_customvalue varchar, OUT customattributekey bigint)
AS $$
    INSERT INTO ectd_customattribute (submissionkey, dmsattribute, customvalue)
    VALUES (p_submissionkey, p_dmsattribute, p_customvalue)
    RETURNING customattributekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spcustomattributeupdate(p_customattributekey bigint, p_dmsattribute varchar, p_customvalue varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_customattribute SET dmsattribute = p_dmsattribute, customvalue = p_customvalue
        WHERE customattributekey = p_customattributekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spcustomfilterinsert(p_userkey bigint, p_customfiltername varchar, p_ichtemplatekey bigint, p_regionaltemplatekey bigint, p_ispublic integer, OUT customfilterkey bigint)
AS $$
    INSERT INTO ectd_customfilter (userkey, customfiltername, ichtemplatekey, regionaltemplatekey, ispublic)
    VALUES (p_userkey, p_customfiltername, p_ichtemplatekey, p_regionaltemplatekey, p_ispublic)
    RETURNING customfilterkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spcustomstatusinsert(p_statusname varchar, p_statustype varchar, p_issystem integer, OUT customstatuskey bigint)
AS $$
    INSERT INTO velvovo_customstatus (statusname, statustype, issystem)
    VALUES (p_statusname, p_statustype, p_issystem)
    RETURNING customstatuskey;
$$ LANGUAGE sql;

-- Whether an eCTD row holds the custom status (CustomStatusDBAccess.IsCustomStatusUsed): a submission's
-- status, a comment's status or type; 1 if one does, else 0.
CREATE OR REPLACE FUNCTION spiscustomstatusused(p_customstatuskey bigint, OUT iscustomstatusused integer)
AS $$
    SELECT CASE WHEN EXISTS (SELECT 1 FROM ectd_submission WHERE status = p_customstatuskey)
                  OR EXISTS (SELECT 1 FROM ectd_comment WHERE p_customstatuskey IN (commentstatus, commenttype))
                THEN 1 ELSE 0 END;
$$ LANGUAGE sql STABLE;

CREATE OR REPLACE FUNCTION spfolderhistoryinsert(p_foldernodekey bigint, p_actioncode integer, p_username varchar, p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar, p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO ectd_foldernodehistory (foldernodekey, actioncode, username, actiondate, reasonforchange, stringresourceid, param0, param1, param2, param3, param4, param5)
    VALUES (p_foldernodekey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid, p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spfoldernodelockinsert(p_foldernodekey bigint, p_submissionkey bigint, p_lockby bigint, p_lockdate timestamp, OUT foldernodelockkey bigint)
AS $$
    INSERT INTO ectd_foldernodelock (foldernodekey, submissionkey, lockby, lockdate)
    VALUES (p_foldernodekey, p_submissionkey, p_lockby, p_lockdate)
    RETURNING foldernodelockkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spfoldernodelockupdate(p_foldernodelockkey bigint, p_foldernodekey bigint, p_submissionkey bigint, p_lockby bigint, p_lockdate timestamp)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_foldernodelock SET foldernodekey = p_foldernodekey, submissionkey = p_submissionkey, lockby = p_lockby, lockdate = p_lockdate
        WHERE foldernodelockkey = p_foldernodelockkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sphealthmonitorinsert(p_instancename varchar, p_type integer, p_lastmodified timestamp, OUT id bigint)
AS $$
    INSERT INTO velvovo_healthmonitor (instancename, type, lastmodified)
    VALUES (p_instancename, p_type, p_lastmodified)
    RETURNING id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubcoverpagedelete(p_coverpagekey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ipub_coverpage WHERE coverpagekey = p_coverpagekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubcoverpageinsert(p_dmsrenditionkey bigint, p_masterpagekey bigint, p_masterpagetype integer, p_countaspage integer, OUT coverpagekey bigint)
AS $$
    INSERT INTO ipub_coverpage (dmsrenditionkey, masterpagekey, masterpagetype, countaspage)
    VALUES (p_dmsrenditionkey, p_masterpagekey, p_masterpagetype, p_countaspage)
    RETURNING coverpagekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubcoverpageupdate(p_coverpagekey bigint, p_dmsrenditionkey bigint, p_masterpagekey bigint, p_masterpagetype integer, p_countaspage integer)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_coverpage SET dmsrenditionkey = p_dmsrenditionkey, masterpagekey = p_masterpagekey, masterpagetype = p_masterpagetype, countaspage = p_countaspage
        WHERE coverpagekey = p_coverpagekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubdocumentdelete(p_documentkey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ipub_document WHERE documentkey = p_documentkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubdocumentinsert(p_dmsrenditionkey integer, p_masterpagekey integer, p_masterpagetype integer, p_tocnodekey integer, p_issplit integer, p_startpage integer, p_endpage integer, p_bookmarktype integer, p_isdeleted smallint, p_outputpdfversion varchar, p_mergetarget bigint, OUT documentkey bigint)
AS $$
    INSERT INTO ipub_document (dmsrenditionkey, masterpagekey, masterpagetype, tocnodekey, issplit, startpage, endpage, bookmarktype, isdeleted, outputpdfversion, mergetarget)
    VALUES (p_dmsrenditionkey, p_masterpagekey, p_masterpagetype, p_tocnodekey, p_issplit, p_startpage, p_endpage, p_bookmarktype, p_isdeleted, p_outputpdfversion, p_mergetarget)
    RETURNING documentkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubmetadataentrydelete(p_metadataentrykey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ipub_metadataentries WHERE metadataentrykey = p_metadataentrykey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubmetadataentryinsert(p_publicationkey bigint, p_metadataentryname varchar, p_sortorder double precision, p_parententrykey bigint, p_category varchar, OUT metadataentrykey bigint)
AS $$
    INSERT INTO ipub_metadataentries (publicationkey, metadataentryname, sortorder, parententrykey, category)
    VALUES (p_publicationkey, p_metadataentryname, p_sortorder, p_parententrykey, p_category)
    RETURNING metadataentrykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubmetadataentryupdate(p_metadataentrykey bigint, p_metadataentryname varchar, p_sortorder double precision)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_metadataentries SET metadataentryname = p_metadataentryname, sortorder = p_sortorder
        WHERE metadataentrykey = p_metadataentrykey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubnodedelete(p_nodekey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ipub_node WHERE nodekey = p_nodekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubnodeinsert(p_type integer, p_nodenumber varchar, p_nodetitle varchar, p_parentnodekey bigint, p_sortorder double precision, p_publicationkey bigint, p_volumekey bigint, p_bookmarkoptions integer, p_isstartofvolume integer, p_omitfromtoc integer, p_sheetcolor integer, p_referenceobjectkey bigint, p_isscaledown integer, p_shorttitle varchar, p_outputmapping varchar, p_hybridoutputfilekey bigint, OUT nodekey bigint)
AS $$
    INSERT INTO ipub_node (type, nodenumber, nodetitle, parentnodekey, sortorder, publicationkey, volumekey, bookmarkoptions, isstartofvolume, omitfromtoc, sheetcolor, referenceobjectkey, isscaledown, shorttitle, outputmapping, hybridoutputfilekey)
    VALUES (p_type, p_nodenumber, p_nodetitle, p_parentnodekey, p_sortorder, p_publicationkey, p_volumekey, p_bookmarkoptions, p_isstartofvolume, p_omitfromtoc, p_sheetcolor, p_referenceobjectkey, p_isscaledown, p_shorttitle, p_outputmapping, p_hybridoutputfilekey)
    RETURNING nodekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubnodeupdate(p_nodekey bigint, p_type integer, p_nodenumber varchar, p_nodetitle varchar, p_parentnodekey bigint, p_sortorder double precision, p_publicationkey bigint, p_volumekey bigint, p_bookmarkoptions integer, p_isstartofvolume integer, p_omitfromtoc integer, p_sheetcolor integer, p_referenceobjectkey bigint, p_isscaledown integer, p_shorttitle varchar, p_outputmapping varchar, p_hybridoutputfilekey bigint, p_metadataentrykey integer)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_node SET type = p_type, nodenumber = p_nodenumber, nodetitle = p_nodetitle, parentnodekey = p_parentnodekey, sortorder = p_sortorder, publicationkey = p_publicationkey, volumekey = p_volumekey, bookmarkoptions = p_bookmarkoptions, isstartofvolume = p_isstartofvolume, omitfromtoc = p_omitfromtoc, sheetcolor = p_sheetcolor, referenceobjectkey = p_referenceobjectkey, isscaledown = p_isscaledown, shorttitle = p_shorttitle, outputmapping = p_outputmapping, hybridoutputfilekey = p_hybridoutputfilekey, metadataentrykey = p_metadataentrykey
        WHERE nodekey = p_nodekey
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

CREATE OR REPLACE FUNCTION spipubtemplatedelete(p_templatekey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ipub_template WHERE templatekey = p_templatekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtemplateinsert(p_name varchar, p_type integer, p_dmsrenditionkey bigint, p_options varchar, OUT templatekey bigint)
AS $$
    INSERT INTO ipub_template (name, type, dmsrenditionkey, options)
    VALUES (p_name, p_type, p_dmsrenditionkey, p_options)
    RETURNING templatekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtemplateupdate(p_templatekey bigint, p_name varchar, p_type integer, p_dmsrenditionkey bigint, p_options varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_template SET name = p_name, type = p_type, dmsrenditionkey = p_dmsrenditionkey, options = p_options
        WHERE templatekey = p_templatekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spleafhistoryinsert(p_leafnodekey bigint, p_actioncode integer, p_username varchar, p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar, p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO ectd_leafnodehistory (leafnodekey, actioncode, username, actiondate, reasonforchange, stringresourceid, param0, param1, param2, param3, param4, param5)
    VALUES (p_leafnodekey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid, p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spmetadatamasterdelete(p_metadatakey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM velvovo_metadatamaster WHERE metadatakey = p_metadatakey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spmetadatamasterinsert(p_metadataname varchar, p_metadatavalue varchar, OUT metadatakey bigint)
AS $$
    INSERT INTO velvovo_metadatamaster (metadataname, metadatavalue)
    VALUES (p_metadataname, p_metadatavalue)
    RETURNING metadatakey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spmetadatamasterupdate(p_metadatakey bigint, p_metadatavalue varchar, p_ishidden integer)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_metadatamaster SET metadatavalue = p_metadatavalue, ishidden = p_ishidden
        WHERE metadatakey = p_metadatakey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spnodegroupinsert(p_submissionkey bigint, p_templatekey bigint, p_parentkey bigint, p_parenttemplatenodeid varchar, p_sortorder double precision, OUT nodegroupkey bigint)
AS $$
    INSERT INTO ectd_nodegroup (submissionkey, templatekey, parentkey, parenttemplatenodeid, sortorder)
    VALUES (p_submissionkey, p_templatekey, p_parentkey, p_parenttemplatenodeid, p_sortorder)
    RETURNING nodegroupkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spnotificationmessageinsert(p_username varchar, p_message varchar, p_status smallint, p_deleted smallint, p_messagetype smallint, p_createdate timestamp, p_isread smallint, OUT notificationmessagekey bigint)
AS $$
    INSERT INTO velvovo_notificationmessage (username, message, status, deleted, messagetype, createdate, isread)
    VALUES (p_username, p_message, p_status, p_deleted, p_messagetype, p_createdate, p_isread)
    RETURNING notificationmessagekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spprofileinsert(p_name varchar, p_region varchar, p_version varchar, p_baseprofilename varchar, p_owner varchar, p_description varchar, OUT profilekey bigint)
AS $$
    INSERT INTO val_profile (name, region, version, baseprofilename, owner, description)
    VALUES (p_name, p_region, p_version, p_baseprofilename, p_owner, p_description)
    RETURNING profilekey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spprofileupdate(p_profilekey bigint, p_name varchar, p_region varchar, p_version varchar, p_baseprofilename varchar, p_owner varchar, p_description varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE val_profile SET name = p_name, region = p_region, version = p_version, baseprofilename = p_baseprofilename, owner = p_owner, description = p_description
        WHERE profilekey = p_profilekey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spsubmissiondelete(p_submissionkey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ectd_submission WHERE submissionkey = p_submissionkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spsubmissionhistoryinsert(p_submissionkey bigint, p_actioncode integer, p_username varchar, p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar, p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO ectd_submissionhistory (submissionkey, actioncode, username, actiondate, reasonforchange, stringresourceid, param0, param1, param2, param3, param4, param5)
    VALUES (p_submissionkey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid, p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spsubmissioninsert(p_applicationkey bigint, p_sequencenumber integer, p_description varchar, p_destination varchar, p_defaultcopyfolder varchar, p_status bigint, p_creationdate timestamp, p_locatorid varchar, p_isdetached bigint, p_defaultoutputfolder varchar, OUT submissionkey bigint)
AS $$
    INSERT INTO ectd_submission (applicationkey, sequencenumber, description, destination, defaultcopyfolder, status, creationdate, locatorid, isdetached, defaultoutputfolder)
    VALUES (p_applicationkey, p_sequencenumber, p_description, p_destination, p_defaultcopyfolder, p_status, p_creationdate, p_locatorid, p_isdetached, p_defaultoutputfolder)
    RETURNING submissionkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spsubmissionupdate(p_submissionkey bigint, p_sequencenumber integer, p_description varchar, p_destination varchar, p_defaultcopyfolder varchar, p_status bigint, p_locatorid varchar, p_defaultoutputfolder varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_submission SET sequencenumber = p_sequencenumber, description = p_description, destination = p_destination, defaultcopyfolder = p_defaultcopyfolder, status = p_status, locatorid = p_locatorid, defaultoutputfolder = p_defaultoutputfolder
        WHERE submissionkey = p_submissionkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sptemplatemappinginsert(p_templatenodeid varchar, p_elementname varchar, p_dtdtype varchar, p_dtdversion varchar, p_module integer, OUT templatemappingkey bigint)
AS $$
    INSERT INTO ectd_templatemapping (templatenodeid, elementname, dtdtype, dtdversion, module)
    VALUES (p_templatenodeid, p_elementname, p_dtdtype, p_dtdversion, p_module)
    RETURNING templatemappingkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sptemplatemappingupdate(p_templatemappingkey bigint, p_templatenodeid varchar, p_elementname varchar, p_dtdtype varchar, p_dtdversion varchar, p_module integer)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ectd_templatemapping SET templatenodeid = p_templatenodeid, elementname = p_elementname, dtdtype = p_dtdtype, dtdversion = p_dtdversion, module = p_module
        WHERE templatemappingkey = p_templatemappingkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovoaclbitmapinsert(p_objectkey bigint, p_objecttype integer, p_userkey bigint, p_privilege bigint, p_productkey integer, p_bitmapdata bytea, OUT aclbitmapkey bigint)
AS $$
    INSERT INTO velvovo_aclbitmap (objectkey, objecttype, userkey, privilege, productkey, bitmapdata)
    VALUES (p_objectkey, p_objecttype, p_userkey, p_privilege, p_productkey, p_bitmapdata)
    RETURNING aclbitmapkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovoaclentryinsert(p_objectkey bigint, p_objecttype bigint, p_userkey bigint, p_privilege bigint, p_productkey bigint, OUT aclentrykey bigint)
AS $$
    INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey)
    VALUES (p_objectkey, p_objecttype, p_userkey, p_privilege, p_productkey)
    RETURNING aclentrykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovocachedchecksuminfoupdate(p_checksumkey bigint, p_dmsrenditionkey bigint, p_creationtime timestamp, p_lastwritetime timestamp, p_length bigint, p_checksum varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_cachedchecksum SET dmsrenditionkey = p_dmsrenditionkey, creationtime = p_creationtime, lastwritetime = p_lastwritetime, length = p_length, checksum = p_checksum
        WHERE checksumkey = p_checksumkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovoconfiginsert(p_configname varchar, p_valuename varchar, p_stringvalue varchar, OUT configkey bigint)
AS $$
    INSERT INTO velvovo_config (configname, valuename, stringvalue)
    VALUES (p_configname, p_valuename, p_stringvalue)
    RETURNING configkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovoconfigupdate(p_configkey bigint, p_configname varchar, p_valuename varchar, p_stringvalue varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_config SET configname = p_configname, valuename = p_valuename, stringvalue = p_stringvalue
        WHERE configkey = p_configkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovodmsrenditioninsert(p_dmsversionkey bigint, p_contenttype varchar, p_isprimaryrendition integer, p_pagecount bigint, p_status varchar, OUT dmsrenditionkey bigint)
AS $$
    INSERT INTO velvovo_dmsrendition (dmsversionkey, contenttype, isprimaryrendition, pagecount, status)
    VALUES (p_dmsversionkey, p_contenttype, p_isprimaryrendition, p_pagecount, p_status)
    RETURNING dmsrenditionkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovodmsrenditionupdate(p_dmsrenditionkey bigint, p_dmsversionkey bigint, p_contenttype varchar, p_isprimaryrendition integer, p_pagecount bigint, p_status varchar)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_dmsrendition SET dmsversionkey = p_dmsversionkey, contenttype = p_contenttype, isprimaryrendition = p_isprimaryrendition, pagecount = p_pagecount, status = p_status
        WHERE dmsrenditionkey = p_dmsrenditionkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovosubpubmappinginsert(p_submissionkey bigint, p_publicationkey bigint, p_parentkey bigint, OUT subpubmappingkey bigint)
AS $$
    INSERT INTO velvovo_subpubmapping (submissionkey, publicationkey, parentkey)
    VALUES (p_submissionkey, p_publicationkey, p_parentkey)
    RETURNING subpubmappingkey;
$$ LANGUAGE sql;

-- A user or group is deleted by marking its row (isdeleted = 1), which restoring clears.
CREATE OR REPLACE FUNCTION spvelvovousergroupdelete(p_userkey bigint)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE velvovo_usergroup SET isdeleted = 1 WHERE userkey = p_userkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovousergroupinsert(p_type bigint, p_username varchar, p_description varchar, p_issystem integer, p_encryptedpassword varchar, p_status bigint, p_firstname varchar, p_middleinitial varchar, p_lastname varchar, p_email varchar, p_usercategory smallint, OUT userkey bigint)
AS $$
    INSERT INTO velvovo_usergroup (type, username, description, issystem, encryptedpassword, status, firstname, middleinitial, lastname, email, usercategory)
    VALUES (p_type, p_username, p_description, p_issystem, p_encryptedpassword, p_status, p_firstname, p_middleinitial, p_lastname, p_email, p_usercategory)
    RETURNING userkey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovouserhistoryinsert(p_userkey bigint, p_actioncode integer, p_username varchar, p_actiondate timestamp, p_reasonforchange varchar, p_stringresourceid varchar, p_param0 varchar, p_param1 varchar, p_param2 varchar, p_param3 varchar, p_param4 varchar, p_param5 varchar, OUT historykey bigint)
AS $$
    INSERT INTO velvovo_userhistory (userkey, actioncode, username, actiondate, reasonforchange, stringresourceid, param0, param1, param2, param3, param4, param5)
    VALUES (p_userkey, p_actioncode, p_username, p_actiondate, p_reasonforchange, p_stringresourceid, p_param0, p_param1, p_param2, p_param3, p_param4, p_param5)
    RETURNING historykey;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spvelvovousermappinginsert(p_userkey bigint, p_dms varchar, p_volume varchar, p_mappedusername varchar, p_encryptedpassword varchar, OUT usermappingkey bigint)
AS $$
    INSERT INTO velvovo_usermapping (userkey, dms, volume, mappedusername, encryptedpassword)
    VALUES (p_userkey, p_dms, p_volume, p_mappedusername, p_encryptedpassword)
    RETURNING usermappingkey;
$$ LANGUAGE sql;

