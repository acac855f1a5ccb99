-- The publication's documents and tabs as the publisher stores them (the NeeS plugin and the
-- publishing logic): the update and delete functions their DB access calls.

CREATE OR REPLACE FUNCTION spipubdocumentupdate(p_documentkey integer, p_dmsrenditionkey integer, p_masterpagekey integer,
    p_masterpagetype integer, p_tocnodekey integer, p_issplit integer, p_startpage integer, p_endpage integer,
    p_bookmarktype integer, p_isdeleted integer, p_outputpdfversion varchar, p_mergetarget integer)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_document SET dmsrenditionkey = p_dmsrenditionkey, masterpagekey = p_masterpagekey, masterpagetype = p_masterpagetype,
            tocnodekey = p_tocnodekey, issplit = p_issplit, startpage = p_startpage, endpage = p_endpage, bookmarktype = p_bookmarktype,
            isdeleted = p_isdeleted, outputpdfversion = p_outputpdfversion, mergetarget = p_mergetarget
        WHERE documentkey = p_documentkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtabupdate(p_tabkey bigint, p_tabtemplatekey bigint, p_masterpagekey bigint, p_isfaceout integer,
    p_usenodenumber integer)
RETURNS integer AS $$
    WITH changed AS (
        UPDATE ipub_tab SET tabtemplatekey = p_tabtemplatekey, masterpagekey = p_masterpagekey, isfaceout = p_isfaceout,
            usenodenumber = p_usenodenumber
        WHERE tabkey = p_tabkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION spipubtabdelete(p_tabkey bigint)
RETURNS integer AS $$
    WITH changed AS (
        DELETE FROM ipub_tab WHERE tabkey = p_tabkey
        RETURNING 1)
    SELECT count(*)::integer FROM changed;
$$ LANGUAGE sql;
