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
